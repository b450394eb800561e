using System;

namespace OBMETRO.SmartCard.Client.Plugins
{
	/// <summary>
	/// Arguments to pass when personalization event is done.
	/// </summary>
	public class DataPrintDoneEventArgs : EventArgs
	{
		private ClientPrinterBase _plugin;
		private string _message;
		/// <summary>
		/// Plugin and message are stored unchecked, and null is allowed.
		/// </summary>
		public DataPrintDoneEventArgs( ClientPrinterBase plugin, string message )
		{
			_plugin = plugin;
			_message = message;
		}

		/// <summary>
		/// The Printer Plugin that raised the event.
		/// </summary>
		public ClientPrinterBase Plugin
		{
			get 
			{
				return _plugin;
			}
		}

		/// <summary>
		/// The message exactly as the plugin passed it. It may be null.
		/// </summary>
		public string Message
		{
			get { return _message; }
		}

	} // class

} // namespace
