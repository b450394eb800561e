using System;
using System.ComponentModel;

namespace OBMETRO.SmartCard.Client.Plugins
{
	/// <summary>
	/// A Printing event to inform the client software of any status change in a Printer Plugin.
	/// </summary>
	[Description("A Printing event to inform the client software of any status change in a Printer Plugin.")]
	public class CardStateChangeEventArgs : EventArgs
	{
		/// <summary>
		/// The plugin and state are both set once by the constructor, with no setters.
		/// </summary>
		private ClientPrinterBase _plugin;
		private PrinterCardState _state;
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="plugin">The Plugin.</param>
		/// <param name="State">The new State</param>
		public CardStateChangeEventArgs( ClientPrinterBase plugin, PrinterCardState State )
		{
			// Stored as passed. A null plugin is not rejected.
			_plugin = plugin;
			_state = State;
		}

		/// <summary>
		/// The Printer Plugin affected by the state change.
		/// </summary>
		[Description("The Printer Plugin affected by the state change.")]
		public ClientPrinterBase Plugin
		{
			get
			{
				return _plugin;
			}
		}

		/// <summary>
		/// The new State.
		/// </summary>
		[Description("The new State.")]
		public PrinterCardState State
		{
			get
			{
				return _state;
			}
		}

	} // class

	/// <summary>
	/// A Printing event to inform the client software of any status change in a Printer Plugins authentication.
	/// </summary>
	[Description("A Printing event to inform the client software of any status change in a Printer Plugins authentication.")]
	public class PrinterStateChangeEventArgs : EventArgs
	{
		/// <summary>
		/// The plugin and state are both set once by the constructor, with no setters.
		/// </summary>
		private ClientPrinterBase _plugin;
		private PrinterState _state;
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="plugin">The Plugin.</param>
		/// <param name="State">The new State</param>
		public PrinterStateChangeEventArgs( ClientPrinterBase plugin, PrinterState State )
		{
			// Stored as passed. A null plugin is not rejected.
			_plugin = plugin;
			_state = State;
		}

		/// <summary>
		/// The Printer Plugin affected by the state change.
		/// </summary>
		[Description("The Printer Plugin affected by the state change.")]
		public ClientPrinterBase Plugin
		{
			get
			{
				return _plugin;
			}
		}

		/// <summary>
		/// The new State.
		/// </summary>
		[Description("The new State.")]
		public PrinterState State
		{
			get
			{
				return _state;
			}
		}

	} // class
}
