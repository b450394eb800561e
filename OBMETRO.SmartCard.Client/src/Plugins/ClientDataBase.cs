using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace OBMETRO.SmartCard.Client.Plugins
{

	/// <summary>
	/// The shared base for data plugins. The constants below set the class byte and the success
	/// status word used for commands.
	/// </summary>
	[System.ComponentModel.Description("Abstract class to sub class from for a Data Plugin. You should not subclass this directly.")]
	public abstract class ClientDataBase : OBMETRO.SmartCard.Client.Plugins.ClientPluginBase, OBMETRO.SmartCard.Client.Plugins.IClientPluginBase, OBMETRO.SmartCard.Client.Plugins.IClientDataBase
	{


		/* ---------------------------------------------------------------------------------------------- 
			Command Prefix Constants
			
			To make the APDU commands easier to read we have created some constants for use in all client 
			plugins when they are creating APDU commands
			
			These should be used as the constant specifies the AUTH/SECURE levels needed for all APDU 
			commands.
		
			Below the constants is a description of each value and where it would be used.
		---------------------------------------------------------------------------------------------- */

		/// <summary>
		/// CLA (Class)
		/// OPEN - No Additional Security needed
		/// </summary>
		public const byte CLS_OPEN = 0x00;
		/// <summary>
		/// CLA (Class)
		/// Authenticated - Secure Channel Needed
		/// </summary>
		public const byte CLS_AUTHENTICATED = 0x80;
		/// <summary>
		/// CLA (Class)
		/// Secure - AUTH and Secure Channel Needed
		/// </summary>
		public const byte CLS_SECURE = 0x84;
		/// <summary>
		/// ATR Byte 1
		/// Indicates that the card is a T1 card (as opposed to a T0 Card)
		/// If this bit is not set then the card is a T0 card, if it is set it
		/// is a T1 card.
		/// </summary>
		public const byte IS_T1_ATR_BYTE1 = 0x81;


		/// <summary>
		/// Return value for all those commands where all that is truely needed
		/// is a successful return code 9000
		/// </summary>
		public static byte[] CommandReturnOkay = new byte[] { 0x90, 0x00 };

		/// <summary>
		/// new Guid() is Guid.Empty, which is the value the StationID comment gives for offline
		/// use.
		/// </summary>
		System.Guid _stationID = new System.Guid();

		bool _enabled = true;

		/// <summary>
		/// Starts true, so a plugin is kept in the processing loop until it clears this flag.
		/// </summary>
		bool _continue = true;

		protected ClientDataBase()
		{
		}

		/// <summary>
		/// Called by the client when the Data Plugin needs to abort any in-progress setup 
		/// which might interfere with the ProcessCommands call.  This function is called 
		/// to handle the case where the user scans more than one card.  They could have 
		/// scanned a card which lead to the commands elongating in more than one pass and 
		/// when they scan another card that is still not complete. The RFID card is not 
		/// in the RfiDriver queue and therefore cannot be 'cancelled', this function is 
		/// how we can force the driver to abort it.
		/// 
		/// This function will be called BEFORE the call to CardInserted(), and allows the 
		/// plugin to return anything it might need to use in the call to CardInserted().
		/// </summary>
		/// <param name="payload"></param>
		public abstract void AbortTransaction(DataPayload payload);

		/// <summary>
		/// Returns the regions of the card associated with each physical button on a 1/2/4 button swipe reader.
		/// </summary>
		public abstract System.Drawing.Rectangle[] ButtonSections { get; }

		/// <summary>
		/// Returns whether the plugin can print cards or not
		/// </summary>
		public abstract bool CanPrint { get; }

		/// <summary>
		/// Returns whether this plugin can process the supplied card based on its ATR.
		/// </summary>
		/// <param name="cardSerial">The serial number supplied by the Card Reader.</param>
		/// <param name="cardATR">The Answer to Reset supplied by the Card Reader.</param>
		/// <returns>True if the plugin can handle this card.</returns>
		public abstract bool CanProcess(byte[] cardSerial, byte[] cardATR);

		/// <summary>
		/// Returns whether the plugin can save the card payload to disk.
		/// </summary>
		public abstract bool CanSave { get; }

		/// <summary>
		/// Returns whether the plugin can handle swipe cards through a swipe reader.
		/// </summary>
		public abstract bool CanSwipe { get; }



		/// <summary>
		/// Returns the List of Card image names for the Plugin to make visible, if any.
		/// </summary>
		public abstract string[] CardImageNames();


		/// <summary>
		/// Returns any images that the plugin wants to display for this payload on this pass.
		/// </summary>
		public abstract System.Drawing.Image[] CardImages(DataPayload incomingPayload);

		/// <summary>
		/// This function is how the plugin is alerted to handle a card. It will be called by 
		/// the client whenever one of the plugins is able to process a card. 
		/// 
		/// </summary>
		public abstract OBMETRO.SmartCard.Client.Plugins.DataPayload CardInserted(byte[] cardSerial, byte[] cardATR, Guid readerID);

		/// <summary>
		/// Indicates whether the processing loop should carry on with this plugin.
		/// </summary>
		public bool ContinueProcessing
		{
			get { return _continue; }
			set { _continue = value; }
		}

		/// <summary>
		/// Returns the Control that will show data associated with a card. Typically this is 
		/// a Label control, but can be anything.
		/// </summary>
		public abstract System.Windows.Forms.Control Data(OBMETRO.SmartCard.Client.Plugins.DataPayload incomingPayload);

		/// <summary>
		/// The Client splits the Data area into a number of 'columns' which get assigned data plugins 
		/// up to a maximum. This function allows the Plugin to tell the client where it can be used - 
		/// values less than zero considered to be left column, zero or greater the right column.
		/// </summary>
		public abstract int DesiredOrder { get; }


		/// <summary>
		/// The Disable reason test is meant to explain why the Plugin has disabled itself when 
		/// Enabled returns false. Once a Plugin is disabled it will stay disabled and the client is 
		/// set back to its wait screen. This message is dispayed first.
		/// </summary>
		public abstract string DisableText { get; }


		/// <summary>
		/// Used by the DataPayload processor to decide if the Client should show this plugins data.
		/// </summary>
		public virtual bool Enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}

		/// <summary>
		/// Indicates if this Data Plugin may be disabled. This is useful for the Admin plugin set that requires all cards to be handled.
		/// </summary>
		public virtual bool CanDisable
		{
			// Defaults to true. A plugin that must handle every card overrides this to return
			// false.
			get { return true; }
		}

		/// <summary>
		/// Returns the Type of Display that should be used to render GetDataAsCSV().
		/// </summary>
		public abstract DisplayType Display { get; }

		/// <summary>
		/// The Client will call this function when determining how to display the results (CSV) of a card. 
		/// This function should return just the header row - sans the trailing carriage return. 
		/// It is view dependent and so the data returned by GetDataAsCSV must match this call.
		/// </summary>
		public abstract string GetCSVHeader(OBMETRO.SmartCard.Client.Plugins.DataPayload incomingPayload);

		/// <summary>
		/// The Client will call this function when determining how to display the results (CSV) of a card. The data 
		/// should be one row as a comma (,) separated string - sans the trailing carriage return. 
		/// It is view dependent and so must match the results from GetCSVHeader.
		/// </summary>
		public abstract string GetDataAsCSV(OBMETRO.SmartCard.Client.Plugins.DataPayload incomingPayload);


		/// <summary>
		/// Indicates to others whether this Data Plugin is locked - that is it cannot allow another processing
		/// pass to occur before this one has compelted all of its commands. This is used to backoff any incoming 
		/// card insertions, generally when the card was reset, but also for any other reason the processing loop 
		/// is taking the Data Plugin offline and we should ignore further actions.
		/// </summary>
		public abstract bool Locked { get; set; }

		/// <summary>
		/// Sets the Card images loaded from configuration into the plugin.
		/// </summary>
		public virtual void SetCardImages(NamedImage[] images)
		{
		}

		/// <summary>
		/// This is the main function that Data Plugins implement and is how they communicate with the card itself.
		/// In order to instruct a card to do something the plugin is passed a DataPayload with a list of commands 
		/// to send to the card. In initial processing runs the array is empty and is how the plugin can say they 
		/// wish to process this card. The client then sends this modified payload to all plugins for a second 
		/// pass. At this point the plugins may return more commands or none.
		/// </summary>
		public abstract OBMETRO.SmartCard.Client.Plugins.DataPayload ProcessCommandList(OBMETRO.SmartCard.Client.Plugins.DataPayload incomingPayload, Guid readerID);

		/// <summary>
		/// This function is how the plugin gets to process a swipe card that is inserted into a swipe reader.
		/// In order to instruct a card to do something the plugin is passed a DataPayload with a list of commands 
		/// to send to the card. In initial processing runs the array is empty and is how the plugin can say they 
		/// wish to process this card. The client then sends this modified payload to all plugins for a second 
		/// pass. At this point the plugins may return more commands or none.
		/// </summary>
		public abstract OBMETRO.SmartCard.Client.Plugins.DataPayload ProcessSwipeCommandList(OBMETRO.SmartCard.Client.Plugins.DataPayload incomingPayload, Guid readerID);

		/// <summary>
		/// Returns the array of ATR's the plugin wishes to be called to handle. These are 
		/// typically generated through the use of an ATRFilter class.
		/// </summary>
		public abstract byte[][] RegisteredATRs { get; }

		/// <summary>
		/// Locks the process - preventing any new cards from being scanned
		/// </summary>
		public void Lock()
		{
			// This goes through the abstract Locked property, so the subclass decides how the lock
			// is stored.
			Locked = true;
		}
		/// <summary>
		/// Allows the process to unlock and continue, clear the state flags
		/// </summary>
		public void Unlock()
		{
			Locked = false;
		}

		/// <summary>
		/// Returns the text the plugin wants to display in the background of the panel on which it is placed. For example, 
		/// you could place the name of the card type that the plugin is processing.
		/// </summary>
		public abstract string WaterMarkText { get; }

		/// <summary>
		/// This is the function that the Client will call when the user wants to save the card payload as a 
		/// disk file. The function should use the XmlWriter that is passed as the current state will be 
		/// serialized to a file when this function completes.
		/// </summary>
		public abstract void WriteAsXML(OBMETRO.SmartCard.Client.Plugins.DataPayload incomingPayload, XmlWriter xmlWriter);


		/// <summary>
		/// This event is fired when the plugin wants to print a card.
		/// </summary>
		public abstract event System.EventHandler<DataPluginPayloadEventArgs> PrintClick;


		/// <summary>
		/// This event is fired when the plugin wants to save a card.
		/// </summary>
		public abstract event System.EventHandler<DataPluginPayloadEventArgs> SaveClick;
		
		/// <summary>
		/// The client station ID. This identifies the PC that is being used as a client for the online service.
		/// This value will be GUID.Empty if we are not using the online system.
		/// </summary>
		public System.Guid StationID
		{
			get { return this._stationID; }
			set { this._stationID = value; }
		}
	}
}
