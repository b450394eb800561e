using System;
using System.ComponentModel;

namespace OBMETRO.SmartCard.Client.Plugins
{
	/// <summary>
	/// An event that is raised by a Plugin.
	/// </summary>
	[Description("An event that is raised by a Plugin.")]
	public partial class PluginEventArgs : EventArgs
	{
		ClientPluginBase _plugin;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="plugin">The plugin</param>
		public PluginEventArgs( ClientPluginBase plugin )
		{
			_plugin = plugin;
		}

		/// <summary>
		/// The Plugin that raised this event.
		/// </summary>
		[Description("The Plugin that raised this event.")]
		public ClientPluginBase Plugin
		{
			get
			{
				return _plugin;
			}
		}

	} // class

	/// <summary>
	/// An event that is raised by a Plugin.
	/// </summary>
	[Description("An event that is raised by a Plugin.")]
	public partial class PluginMessageEventArgs : EventArgs
	{
		string _message;
		ClientPluginBase _plugin;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="plugin">The plugin</param>
		/// <param name="message">The message</param>
		public PluginMessageEventArgs( ClientPluginBase plugin, string message )
		{
			_plugin = plugin;
			_message = message;
		}

		/// <summary>
		/// The Plugin that raised this event.
		/// </summary>
		[Description("The Plugin that raised this event.")]
		public ClientPluginBase Plugin
		{
			get
			{
				return _plugin;
			}
		}

		/// <summary>
		/// The message
		/// </summary>
		[Description("The message")]
		public string Message
		{
			get
			{
				return _message;
			}
		}

	} // class
} // namespace
