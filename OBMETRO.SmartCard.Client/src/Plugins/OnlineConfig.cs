/*
 * Binds the online plugin's settings section through ConfigurationSection. Each property reads and
 * writes the base indexer under its attribute name, and the attribute supplies the value used when
 * the setting is absent. NodeList is the only required setting, so loading a section without it
 * raises a configuration error.
 */
using System.Configuration;

namespace OBMETRO.SmartCard.Client.Plugins
{
	[System.ComponentModel.Description("The configuration options that are used by an Online Plugin.")]
	public class OnlineConfig : ConfigurationSection
	{		
		protected OnlineConfig() { }

		/// <summary>
		/// Both interval settings are strings such as "60s" and "15s", and nothing here parses
		/// them.
		/// </summary>
		[ConfigurationProperty("HeartbeatInterval", DefaultValue = "60s")]
		public string HeartbeatInterval
		{
			get { return ((string)(base["HeartbeatInterval"])); }
			set { base["HeartbeatInterval"] = value; }
		}

		[ConfigurationProperty("Locked", DefaultValue = false)]
		public bool Locked
		{
			get { return ((bool)(base["Locked"])); }
			set { base["Locked"] = value; }
		}

		/// <summary>
		/// There is no default for this setting, so a missing NodeList fails when the section loads
		/// rather than when it is read.
		/// </summary>
		[ConfigurationProperty("NodeList", IsRequired = true)]
		public string NodeList
		{
			get { return ((string)(base["NodeList"])); }
			set { base["NodeList"] = value; }
		}

		[ConfigurationProperty("HeartbeatDisabled", DefaultValue = false, IsRequired = false)]
		public bool HeartbeatDisabled
		{
			get { return ((bool)(base["HeartbeatDisabled"])); }
			set { base["HeartbeatDisabled"] = value; }
		}

		[ConfigurationProperty("MaximumRetries", DefaultValue = 5, IsRequired = false)]
		public int MaximumRetries
		{
			get { return ((int)(base["MaximumRetries"])); }
			set { base["MaximumRetries"] = value; }
		}

		[ConfigurationProperty("ReconnectInterval", DefaultValue = "15s")]
		public string ReconnectInterval
		{
			get { return ((string)(base["ReconnectInterval"])); }
			set { base["ReconnectInterval"] = value; }
		}
	}
}
