using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace OBMETRO.SmartCard.Client.Plugins
{
	/// <summary>
	/// Base for every plugin. It supplies working defaults for the optional members: CleanUp and
	/// UpdateSettings do nothing, Timeout is 5, and GetMenuItems returns no items. A subclass only
	/// has to supply Caption, Information and Version, plus whatever its more specific base adds.
	/// </summary>
	[Description("Abstract class to sub class from for a Plugin. You should not subclass this directly unless you add functionality to the client software.")]
	public abstract class ClientPluginBase : IClientPluginBase
	{
		/// <summary>
		/// An Event to issue if a message has to be sent
		/// </summary>
		public virtual event EventHandler<PluginMessageEventArgs> ShowMessage;

		/// <summary>
		/// Cleans up the class and closes down any functions that require cleaning up.
		/// </summary>
		public virtual void CleanUp() { return; }



		/// <summary>
		/// The text to display three tabs across the client software.
		/// </summary>
		public abstract string Caption { get; }

		/// <summary>
		/// The default timeout for functions within this class in seconds. Default value = 5 seconds.
		/// </summary>
		public virtual int Timeout { get { return 5; } }

		/// <summary>
		/// A collection of UI elements to embed into the client software.
		/// </summary>
		/// <returns>A collection of controls or an empty collection.</returns>
		public virtual ToolStripItem[] GetMenuItems()
		{
			// An empty array is returned rather than null, so the client can loop over the result
			// without a null check. Each call returns a new array.
			return new ToolStripItem[0];
		}



		/// <summary>
		/// An event that is raised when a setting has been changed within the interface.
		/// </summary>
		public virtual event EventHandler<PluginEventArgs> SettingsChanged;

		/// <summary>
		/// Sub this to update settings from the Client Software.
		/// </summary>
		public virtual void UpdateSettings() { return; }



		/// <summary>
		/// The debug information for this object.
		/// </summary>
		public abstract Control Information { get; }

		/// <summary>
		/// The version of this object.
		/// </summary>
		public abstract Version Version { get; }
	}
}
