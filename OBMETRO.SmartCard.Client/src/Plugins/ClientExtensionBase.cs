using System;
using System.Windows.Forms;

namespace OBMETRO.SmartCard.Client.Plugins
{
	public abstract class ClientExtensionBase : ClientPluginBase, IClientExtensionBase
	{
		/// <summary>
		/// The short version of the caption for the plugin.
		/// </summary>
		public abstract override string Caption { get; }

		/// <summary>
		/// Obtains the control that handles the information for this plugin.
		/// </summary>
		public abstract override Control Information { get; }

		/// <summary>
		/// The version of this plugin.
		/// </summary>
		public abstract override Version Version { get; }

		/// <summary>
		/// Sub this function to load your settings.
		/// </summary>
		public abstract void LoadSettings();

		/// <summary>
		/// Sub this function to save your settings.
		/// </summary>
		/// <param name="remember">Indicates if the settings should be persisted at the end.</param>
		public abstract void SaveSettings(bool remember);

		/// <summary>
		/// Raised when you want to cancel a set operation await a load or save completion operation. e.g call after SaveSettings.
		/// </summary>
		public abstract event EventHandler<BooleanEventArgs> SetOkay;

		public virtual bool ShowWelcome
		{
			get { return false; }
		}

		public virtual Control WelcomeSection
		{
			get { return null; }
		}
	}

	/// <summary>
	/// A boolean event args
	/// </summary>
	public partial class BooleanEventArgs : EventArgs
	{
		private bool _okay;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="okay">The Okay status.</param>
		public BooleanEventArgs( bool okay )
			: base()
		{
			_okay = okay;
		}

		/// <summary>
		/// The Okay status.
		/// </summary>
		public bool Okay
		{
			get
			{
				return _okay;
			}
		}
	}
}
