/*
 * Exposes a configuration section holding one Colours string, read from and written to the
 * section's property bag, with the attribute default used when the setting is absent.
 */
using System;
using System.Configuration;

namespace OBMETRO.SmartCard.Client.Graphics
{
	public class Config : ConfigurationSection
	{
		public Config()
		{ 
		}
		
		[ConfigurationProperty("Colours", DefaultValue = "FFFF0000#FF90EE90#FFFFFF00#FF808080#FF90EE90#FFFF0000#FFFF0000#FFFFFF00#DC")]
		public String Colours
		{
			get
			{
				return (String)this["Colours"];
			}
			set
			{
				this["Colours"] = value;
			}
		}
	}	
}
