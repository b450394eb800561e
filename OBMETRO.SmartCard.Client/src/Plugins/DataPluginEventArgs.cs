using System;
using System.ComponentModel;

namespace OBMETRO.SmartCard.Client.Plugins
{
	/// <summary>
	/// An event that is raised by a Data Plugin.
	/// </summary>
	[Description("An event that is raised by a Data Plugin.")]
	public class DataPluginEventArgs : EventArgs
	{
		/// <summary>
		/// This is set only by the constructor and has no setter, so Plugin stays the same for the
		/// life of the event. Null is not rejected.
		/// </summary>
		ClientDataBase _plugin;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="dataPlugin">The plugin</param>
		public DataPluginEventArgs( ClientDataBase dataPlugin )
		{
			// The reference is stored as given, without a copy or a check.
			_plugin = dataPlugin;
		}

		/// <summary>
		/// The Data Plugin that raised this event.
		/// </summary>
		[Description("The Data Plugin that raised this event.")]
		public ClientDataBase Plugin
		{
			get
			{
				return _plugin;
			}
		}
	}


	/// <summary>
	/// An event that is raised by a Data Plugin to display data.
	/// </summary>
	[Description("An event that is raised by a Data Plugin to display data.")]
	public class DataPluginDisplayEventArgs : EventArgs
	{
		/// <summary>
		/// All three fields are set once in the constructor and are read-only afterwards.
		/// </summary>
		DataPayload _payload;
		ClientDataBase _plugin;
		string _url;


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="dataPlugin">The Plugin</param>
		/// <param name="URL">The URL used to display the data</param>
		/// <param name="payload">The payload</param>
		public DataPluginDisplayEventArgs( ClientDataBase dataPlugin, string URL, DataPayload payload )
		{
			// Nothing is validated, so a null payload, plugin or URL reaches the handler as it was
			// passed.
			_payload = payload;
			_plugin = dataPlugin;
			_url = URL;
		}

		/// <summary>
		/// The data that the event wants to display.
		/// </summary>
		[Description("The data that the event wants to display.")]
		public DataPayload Payload
		{
			get { return _payload; }
		}

		/// <summary>
		/// The Data Plugin that raised this event.
		/// </summary>
		[Description("The Data Plugin that raised this event.")]
		public ClientDataBase DataPlugin
		{
			get { return _plugin; }
		}

		/// <summary>
		/// The URL used to display the data. This is interpreted by the client software.
		/// </summary>
		[Description("The URL used to display the data. This is interpreted by the client software.")]
		public string URL
		{
			get
			{
				return _url;
			}
		}



	} // class
}
