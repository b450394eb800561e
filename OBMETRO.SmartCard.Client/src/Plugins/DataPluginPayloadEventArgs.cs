using System;
using System.ComponentModel;

namespace OBMETRO.SmartCard.Client.Plugins
{
	/// <summary>
	/// An event raised by a Data Plugin for data passing.
	/// </summary>
	[Description("An event raised by a Data Plugin for data passing.")]
	public partial class DataPluginPayloadEventArgs : EventArgs
	{
		DataPayload _payload;
		ClientDataBase _plugin;


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="plugin">The Plugin</param>
		/// <param name="payload">The payload</param>
		public DataPluginPayloadEventArgs( ClientDataBase plugin, DataPayload payload )
		{
			_payload = payload;
			_plugin = plugin;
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
		/// The Data Plugin that raised the event.
		/// </summary>
		[Description("The Data Plugin that raised the event.")]
		public ClientDataBase Plugin
		{
			get { return _plugin; }
		}

	} // class

}
