using System.Windows.Forms;
using System;
using System.ComponentModel;
using System.Drawing;

namespace OBMETRO.SmartCard.Client
{
    #region Enums
    /// <summary>
    /// The different Service states.
    /// </summary>
    public enum ServiceStatus : int
    {
        /// <summary>
        /// Values count up from zero in declaration order, so None is the default of an unset field
        /// and inserting a member shifts every later value.
        /// </summary>
        None,
        Loaded,
        Initialising,
        Running,
        Stopped,
        Aborting
    }
    #endregion
}

namespace OBMETRO.SmartCard.Client.Plugins
{
    #region Enums
    /// <summary>
    /// The states that an Online Data Plugin can be in.
    /// </summary>
    [Description("The states that an Online Data Plugin can be in.")]
    public enum OnlineStatus : int
    {
        /// <summary>
        /// Disabled is zero and therefore the default of an unset status; keep new members at the
        /// end so stored or compared values stay valid.
        /// </summary>
        Disabled,
        Stopped,
        Started,
        Online,
        Retrying,
        Offline,
        /// <summary>
        /// Declared last, ProxyWait takes the highest value of this enum.
        /// </summary>
        ProxyWait
    }
    /// <summary>
    /// What type of display a Data Plugin can produce.
    /// </summary>
    [Description("What type of display a Data Plugin can produce.")]
    public enum DisplayType
    {
        /// <summary>
        /// A Web Search Control display
        /// </summary>
        Web,
        /// <summary>
        /// A Tab Page display
        /// </summary>
        Tab,
        /// <summary>
        /// It doesn't display a Control
        /// </summary>
        None,
        /// <summary>
        /// A temporary window
        /// </summary>
        Window,
        /// <summary>
        /// A maximised window
        /// </summary>
        MaxWindow,
        /// <summary>
        /// The card data is kept for the next plugin.
        /// </summary>
        PreserveCardData
    }
    /// <summary>
    /// True is zero, so a default TriState reads as True rather than Unknown; check this before
    /// relying on the default.
    /// </summary>
    public enum TriState
    {
        True,
        False,
        Unknown
    }

    /// <summary>
    /// The states that a Printer Data Plugin can be in.
    /// </summary>
    public enum PrinterState
    {
        /// <summary>
        /// None is zero, the default of an unset printer state.
        /// </summary>
        None,
        NotAuthenticated,
        Authenticating,
        FailedAuthenticate,
        Authenticated,
        Cancelled
    }
    /// <summary>
    /// The card states a Printer Data Plugin can be in.
    /// </summary>
    public enum PrinterCardState
    {
        /// <summary>
        /// Zero value and default of an unset card state, before any job step has been reported.
        /// </summary>
        None,
        /// <summary>
        /// Card has passed initialisation
        /// </summary>
        Initialized,
        /// <summary>
        /// Printer is writing Prepersonalization data
        /// </summary>
        Prepersonalizing,
        /// <summary>
        /// Printer is writing or reading Personalization data
        /// </summary>
        Personalizing,
        /// <summary>
        /// Printer is printing data on the card.
        /// </summary>
        Printing,
        /// <summary>
        /// Printer is laminating the card.
        /// </summary>
        Laminating,
        /// <summary>
        /// Card has completed jobs successfully.
        /// </summary>
        Complete,
        /// <summary>
        /// Card has failed to complete the jobs.
        /// </summary>
        Failed
    }

    /// <summary>
    /// The common Plugin methods.
    /// </summary>
    [Description("The common Plugin methods.")]
    public interface IClientPluginBase
    {
        #region Properties
        /// <summary>
        /// A title to display.
        /// </summary>
        string Caption { get; }
        /// <summary>
        /// Control that shows details about the plugin.
        /// </summary>
        Control Information { get; }
        /// <summary>
        /// How long a Data Plugin can take to respond to a command list.
        /// </summary>
        int Timeout { get; }
        /// <summary>
        /// Up to 4 byte version of the Plugin.
        /// </summary>
        Version Version { get; }
        #endregion
        #region Methods
        /// <summary>
        /// Menu entries the plugin contributes to the host.
        /// </summary>
        ToolStripItem[] GetMenuItems();
        /// <summary>
        /// Called by the host to release whatever the plugin holds.
        /// </summary>
        void CleanUp();
        #endregion
        #region Events
        /// <summary>
        /// Carries an exception and whether the host should log out.
        /// </summary>
        event EventHandler<PluginMessageEventArgs> ShowMessage;
        /// <summary>
        /// Raised with the station ID and a flag when the plugin's settings change.
        /// </summary>
        event EventHandler<PluginEventArgs> SettingsChanged;
        #endregion

        /// <summary>
        /// Asks the plugin to apply its current settings.
        /// </summary>
        void UpdateSettings();
    }
    /// <summary>
    /// The common Reader Plugin methods for a version 2 reader.
    /// </summary>
    [Description("The common Reader Plugin methods for a version 2 reader.")]
    public interface IClientReaderBase2
    {
        #region Properties
        /// <summary>
        /// Number of connected readers this driver recognizes.
        /// </summary>
        int ReaderCount { get; }

        /// <summary>
        /// Driver version number.
        /// </summary>
        string DriverVersion { get; }
        #endregion
        #region Methods
        /// <summary>
        /// Does what it says.
        /// </summary>
        /// <returns>True if successful.</returns>
        bool Initialise();
        /// <summary>
        /// Tells the driver what ATR values to look for when it detects
        /// a card in any of its readers.
        /// </summary>
        /// <param name="atr">The ATR value to register with the driver.</param>
        void RegisterATR(byte[] atr);
        /// <summary>
        /// Does what it says.
        /// </summary>
        /// <param name="atrs">Multiple ATR values to register with the driver.</param>
        void RegisterATRs(byte[][] atrs);
        /// <summary>
        /// Check if the driver recognises a percieved reader handle.
        /// </summary>
        /// <param name="handle">Percieved handle of a reader.</param>
        /// <returns>True if the handle refers to a driver opened reader, otherwise False.</returns>
        bool IsReaderHandle(UInt64 handle);
        /// <summary>
        /// Get the driver's handle of a specified reader. Typically an index, this is just a convenience 
        /// method for quickly deciding which reader a plugin can use. Not to be confused with the 
        /// device driver function, OpenReader(), which opens a reader for reading and writing to a  
        /// smart card. All drivers must implement a reader handle which will be used by basic functions 
        /// to avoid the more time consuming method enumerating which reader is the most appropriate.
        /// </summary>
        /// <param name="readerNumber">The reader to get the handle of; zero represents the 
        /// first reader.</param>
        /// <returns>Driver's internal handle of the reader.</returns>
        UInt64 OpenReader(int readerNumber);
        /// <summary>
        /// Get's the name of the reader associated with the specified reader handle.
        /// </summary>
        /// <param name="readerHandle">Driver's handle of the reader referenced.</param>
        /// <returns></returns>
        string GetReaderName(UInt64 readerHandle);
        /// <summary>
        /// Get any error that has occurred within the reader since the last inquiry.
        /// </summary>
        /// <param name="readerHandle">Driver provided reader handle.</param>
        /// <returns></returns>
        string GetReaderError(UInt64 readerHandle);
        /// <summary>
        /// Close a reader.  You must close a reader to be able to open it again.
        /// </summary>
        /// <param name="readerHandle">Driver provided reader handle.</param>
        /// <returns>True if successful.</returns>
        bool CloseReader(UInt64 readerHandle);
        /// <summary>
        /// Return a card handle for a card that has a specific serial number.
        /// </summary>
        /// <param name="readerHandle">Driver provided reader handle.</param>
        /// <param name="cardSerial">Card's serial number.</param>
        /// <returns>Card handle.</returns>
        UInt64 OpenCard(UInt64 readerHandle, byte[] cardSerial);
        /// <summary>
        /// Return the handle of a card in a reader.
        /// </summary>
        /// <param name="readerHandle">Driver provided reader handle.</param>
        /// <returns>Card's handle</returns>
        UInt64 OpenCard(UInt64 readerHandle);
        /// <summary>
        /// Get the card's ATR and serial number.
        /// </summary>
        /// <param name="cardHandle">Driver provide card handle.</param>
        /// <returns></returns>
        byte[] GetCardATRAndSerial(UInt64 cardHandle);
        /// <summary>
        /// Send an APDU to a card.
        /// </summary>
        /// <param name="cardHandle">Driver provided card handle.</param>
        /// <param name="CLA">Instruction Class value.</param>
        /// <param name="INS">Instruction value.</param>
        /// <param name="P1">Instruction parameter 1 value.</param>
        /// <param name="P2">Instruction parameter 2 value.</param>
        /// <param name="Li">Amount of bytes in the data input block.</param>
        /// <param name="Le">Amount of bytes in the data returned by the card.</param>
        /// <param name="Lr">Amount of bytes to return from this method.</param>
        /// <param name="TXBuffer">Data to place into data input block.</param>
        /// <returns>Returned byte array from the card.</returns>
        byte[] SendAPDU(UInt64 cardHandle, byte CLA, byte INS, byte P1, byte P2, byte Li, byte Le, byte Lr, byte[] TXBuffer);
        /// <summary>
        /// Get's the card's ATR without any forced alterations to it.
        /// </summary>
        /// <param name="cardHandle"></param>
        /// <returns></returns>
        byte[] GetCardRawATR(UInt64 cardHandle);
        /// <summary>
        /// Get's the card's ATR as reported from the driver.  That is, after any 
        /// forced alterations by the driver to the raw ATR, if necessary.
        /// </summary>
        /// <param name="cardHandle"></param>
        /// <returns></returns>
        byte[] GetCardCleanATR(UInt64 cardHandle);
        /// <summary>
        /// Returns the whole APDU trace recorded for the card as one string.
        /// </summary>
        string GetCardAPDUTrace(UInt64 cardHandle);
        /// <summary>
        /// Returns one row of the trace; rowNumber is unsigned, so a negative index cannot be
        /// passed.
        /// </summary>
        string GetCardAPDUTraceLine(UInt64 cardHandle, UInt16 rowNumber);
        /// <summary>
        /// Returns up to numberOfRows trace rows as separate strings.
        /// </summary>
        string[] GetCardAPDUTrace(UInt64 cardHandle, UInt16 numberOfRows);
        /// <summary>
        /// Number of rows in the card's trace, limited to the UInt16 range of 0 to 65535.
        /// </summary>
        UInt16 GetCardAPDUTraceCount(UInt64 cardHandle);
        /// <summary>
        /// Returns the last error recorded for the card.
        /// </summary>
        string GetCardError(UInt64 cardHandle);
        /// <summary>
        /// Close a card. You must close a reader to be able to open it again.
        /// </summary>
        /// <param name="cardHandle"></param>
        /// <returns></returns>
        bool CloseCard(UInt64 cardHandle);
        /// <summary>
        /// Returns the ATR values registered through RegisterATR and RegisterATRs.
        /// </summary>
        byte[][] GetRegisteredATRs();
        #endregion
    }

    /// <summary>
    /// The Online Data Plugin methods.
    /// </summary>
    [Description("The Online Data Plugin methods.")]
    public interface IClientOnlineBase
    {
        #region Properties
        /// <summary>
        /// Returns <c>True</c> if connected, <c>False</c> if not.
        /// </summary>
        bool Connected { get; }
        /// <summary>
        /// The URL of the Server (as set from parent application).
        /// </summary>
        string ConnectedUrl { get; }
        /// <summary>
        /// The currently set station setkin from the server.
        /// </summary>
        Skin CurrentSkin { get; }
        /// <summary>
        /// Set to <c>True</c> if Start() has been called, <c>False</c> when Stop() has been called.
        /// </summary>
        bool IsRunning { get; }
        /// <summary>
        /// Raw synchronisation wrapper; the mock returns null, so callers should allow for no
        /// wrapper.
        /// </summary>
        OBMETRO.SmartCard.Client.Plugins.Json.JsonSyncWrapper RawSync { get; }
        /// <summary>
        /// The names of the readers from the application.
        /// </summary>
        string[] ReaderNames { get; }
        /// <summary>
        /// The Id's of the current readers.  The reader name and Id will have the same index.
        /// </summary>
        Guid[] ReaderIDs { get; }
        /// <summary>
        /// Method to read the server time.  Allows for inaccuracies in the client's clock.
        /// </summary>
        DateTime ServerDateTime { get; }
        /// <summary>
        /// The current status of the Plugin.
        /// </summary>
        OnlineStatus Status { get; set; }
        /// <summary>
        /// This is the only method to set:  <c>ReaderNames</c>, <c>ReaderIDs</c>, <c>ConnectedUrl</c>.
        /// </summary>
        /// <param name="readerIDs">The readers known to the driver.  They must keep the same index as the readerNames values.</param>
        /// <param name="readerNames">The user friendly names of the driver's readers.</param>
        void SetReaders(Guid[] readerIDs, string[] readerNames);
        /// <summary>
        /// Called to start the Plugin working.
        /// </summary>
        void Start();
        /// <summary>
        /// Name of the device to which the Plugin is connected.
        /// </summary>
        string Mode { get; set; }
        /// <summary>
        /// Called to stop the Plugin.
        /// </summary>
        void Stop();
        /// <summary>
        /// Resets the station the plugin serves.
        /// </summary>
        void ResetStation();
        /// <summary>
        /// Contact the server with the current user details.
        /// </summary>
        /// <param name="stationID">The Station ID that the device runs as.</param>
        /// <param name="userName">The user's name.</param>
        /// <param name="password">The user's password.</param>
        /// <returns><c>True</c> if the contact succeeded, <c>False</c> if contact failed.</returns>
        bool AuthenticateUserPassword(Guid stationID, string userName, string password);
        /// <summary>
        /// Compares the installed components with the server and returns a list of version details.
        /// </summary>
        ComponentVersionInfo[] CheckVersions(ComponentVersionInfo[] installedComponents);
        /// <summary>
        /// Check if the Server is still reachable.
        /// </summary>
        /// <returns>True, if Server is reached.</returns>
        bool Ping();
        #endregion
        #region Events
        /// <summary>
        /// Raised to notify the application of a connection state change.
        /// </summary>
        event EventHandler<OnlineStatusEventArgs> StatusChanged;
        /// <summary>
        /// Raised to ask the consuming firmware for proxy details with which to access the configuration Server.
        /// </summary>
        event EventHandler<OnlineProxyEventArgs> ProxyRequest;
        /// <summary>
        /// Raised if the plugin connects to a Server that has a new Skin.
        /// </summary>
        event EventHandler<OnlineSkinEventArgs> SkinChange;
        #endregion
    }
    /// <summary>
    /// The Printer Data Plugin methods.
    /// </summary>
    [Description("The Printer Data Plugin methods.")]
    public interface IClientPrinterBase
    {
        #region Properties
        /// <summary>
        /// The name of the Printer.
        /// </summary>
        string PrinterName { get; }
        /// <summary>
        /// <c>True</c> if the printer can print on both sides of the card.
        /// </summary>
        bool CanPrintDoubleSided { get; }
        /// <summary>
        /// <c>True</c> if the Printer is designed to write to the card's IC.
        /// </summary>
        bool CanWriteSmartcard { get; }
        /// <summary>
        /// Returns the last error received from the Printer.
        /// </summary>
        int LastError { get; }
        /// <summary>
        /// An image of the Printer.
        /// </summary>
        Bitmap PrinterImage { get; }
        /// <summary>
        /// <c>True</c> if the Printer is connected to the User Station.
        /// </summary>
        bool IsConnected { get; }
        #endregion
        #region Mutators
        /// <summary>
        /// Print job calls; StartDoc chooses the sides to print and EndDoc or AbortDoc ends the
        /// job.
        /// </summary>
        bool AbortDoc();
        bool EndDoc();
        bool EndPage();
        /// <summary>
        /// Tells whether the named reader belongs to this printer.
        /// </summary>
        bool IsReaderPrinter(string readerName);
        /// <summary>
        /// Prints front and back data in one call.
        /// </summary>
        void Print(CardPrintData frontData, CardPrintData backData);
        void ResetPrinter();
        /// <summary>
        /// Chooses the sides that get a top coat.
        /// </summary>
        void SetTopCoat(bool toFront, bool toBack);
        /// <summary>
        /// Passes on whether the smart card step worked so the printer can go on.
        /// </summary>
        bool SmartcardContinue(bool okay);
        bool StartDoc(bool printFront, bool printBack);
        bool StartPage();
        bool Test();
        #endregion
        /// <summary>
        /// Turns an error number such as LastError into readable text.
        /// </summary>
        string ErrorMessage(int errorNum);
        /// <summary>
        /// Adds a reader name that this printer should know about.
        /// </summary>
        void AddReaderName(string readerName);
    }
    /// <summary>
    /// The common Data Plugin methods.
    /// </summary>
    [Description("The common Data Plugin methods.")]
    public interface IClientDataBase
    {
        #region Properties
        /// <summary>
        /// A set of rectangles within which a menu may sensibly be placed without obscuring any feature of the 
        /// Display that the Data Plugin has produced.
        /// </summary>
        Rectangle[] ButtonSections { get; }
        /// <summary>
        /// Defines if the Data Plugin can print details on the card.
        /// </summary>
        bool CanPrint { get; }
        /// <summary>
        /// Defines if the Data Plugin can save details onto a file.
        /// </summary>
        bool CanSave { get; }
        /// <summary>
        /// Defines if the Data Plugin can accept swipe data for data lookup from text not from scanning cards.
        /// </summary>
        bool CanSwipe { get; }
        /// <summary>
        /// A Data Plugin sets this to <code>False</code> to prevent any subsequent Data Plugin being 
        /// activated by the commands it is processing currently.
        /// </summary>
        bool ContinueProcessing { get; set; }
        /// <summary>
        /// The order the Data Plugin wishs to be called in the list of processors.
        /// </summary>
        int DesiredOrder { get; }
        /// <summary>
        /// Text to display.
        /// </summary>
        string DisableText { get; }
        /// <summary>
        /// The Data Plugin's display type.
        /// </summary>
        DisplayType Display { get; }
        /// <summary>
        /// Defines if the Data Plugin is enabled.
        /// </summary>
        bool Enabled { get; set; }
        /// <summary>
        /// If the validation state of the Data Plugin is locked then this is <c>True</c>.
        /// </summary>
        bool Locked { get; set; }
        /// <summary>
        /// ATR values the plugin can handle, as used by CanProcess.
        /// </summary>
        byte[][] RegisteredATRs { get; }
        /// <summary>
        /// The Id of the Station from the Service.
        /// </summary>
        Guid StationID { get; set; }
        /// <summary>
        /// The text to display in the background of the Display.
        /// </summary>
        string WaterMarkText { get; }
        /// <summary>
        /// Whether the user may disable the plugin; DisableText labels that option.
        /// </summary>
        bool CanDisable { get; }
        #endregion
        #region Methods
        /// <summary>
        /// The CSV header and data row should describe the same columns for one payload.
        /// </summary>
        string GetCSVHeader(DataPayload incomingPayload);
        string GetDataAsCSV(DataPayload incomingPayload);
        /// <summary>
        /// Stops the transaction for the given payload.
        /// </summary>
        void AbortTransaction(DataPayload payload);
        /// <summary>
        /// Checks the specified serial and ATR values with its registered values.
        /// </summary>
        /// <param name="cardSerial">The Serial of the card.</param>
        /// <param name="cardATR">The ATR of the card.</param>
        /// <returns>True if the Plugin has instructions it can use.</returns>
        bool CanProcess(byte[] cardSerial, byte[] cardATR);
        /// <summary>
        /// Writes the payload data to the XML writer given by the caller.
        /// </summary>
        void WriteAsXML(DataPayload incomingPayload, System.Xml.XmlWriter xmlWriter);
        /// <summary>
        /// Gets a Control to add to the messages Control.
        /// </summary>
        /// <param name="incomingPayload"></param>
        /// <returns></returns>
        Control Data(DataPayload incomingPayload);

        /// <summary>
        /// Gets the card images from the latest data payload. Used for "card imaged customisation".
        /// </summary>
        /// <param name="incomingPayload">The payload from the server,</param>
        Image[] CardImages(DataPayload incomingPayload);

        /// <summary>
        /// Gets the image names from the latest data payload. Used for "card imaged customisation".
        /// </summary>
        /// <returns>The names of the images requested.</returns>
        string[] CardImageNames();

        /// <summary>
        /// Called when a smartcard is present in a reader.
        /// </summary>
        /// <param name="cardSerial">The serial number of the card.</param>
        /// <param name="cardATR">The ATR of the card.</param>
        /// <param name="readerID">The Station ID that the card is in.</param>
        /// <returns>Null if the Plugin wasn't initiated otherwise a DTO containing the arguments that should be passed to the Commands.</returns>
        DataPayload CardInserted(byte[] cardSerial, byte[] cardATR, Guid readerID);
        /// <summary>
        /// Run the provided Commands from the List in the DTO.
        /// </summary>
        /// <param name="incomingPayload">A DTO containing a Command List and the context of the arguments</param>
        /// <returns>The incoming DTO with the data appended by the commands in the Command List.</returns>
        DataPayload ProcessCommandList(DataPayload incomingPayload, Guid readerID);
        /// <summary>
        /// Run the provided Commands from the List in the DTO but as a result of swiping not reading a card.
        /// </summary>
        /// <param name="incomingPayload">A DTO containing a Command List and the context of the arguments</param>
        /// <param name="readerID">The Station ID</param>
        /// <returns>The incoming DTO with the data appended by the commands in the Command List.</returns>
        DataPayload ProcessSwipeCommandList(DataPayload incomingPayload, Guid readerID);
        /// <summary>
        /// Locks the Validation state of the Plugin.
        /// </summary>
        void Lock();
        /// <summary>
        /// Unlocks the Validation state of the Plugin
        /// </summary>
        void Unlock();

        /// <summary>
        /// Gives the plugin named images to use in card image customisation.
        /// </summary>
        void SetCardImages(NamedImage[] images);
        #endregion
        #region Events
        /// <summary>
        /// An event that the Data Plugin should raise whenever it is requested to print.
        /// </summary>
        event EventHandler<DataPluginPayloadEventArgs> PrintClick;
        /// <summary>
        /// An event that the Data Plugin should raise whenever it is requested to save.
        /// </summary>
        event EventHandler<DataPluginPayloadEventArgs> SaveClick;
        #endregion
    }
    /// <summary>
    /// Extension plugin that can add a welcome section and keeps its settings.
    /// </summary>
    public interface IClientExtensionBase
    {
        /// <summary>
        /// Raised with a Boolean result to set the host's okay state.
        /// </summary>
        event EventHandler<BooleanEventArgs> SetOkay;
        bool ShowWelcome { get; }
        Control WelcomeSection { get; }
        void LoadSettings();
        /// <summary>
        /// remember says whether settings should be kept between sessions.
        /// </summary>
        void SaveSettings(bool remember);
    }
    #endregion
    #region enum
    /// <summary>
    /// Used to assist the Views, Controllers and Presenters with the layout of their Controls
    /// and to position some payload elements appropriately.
    /// </summary>
    [Serializable]
    public enum VerticalAlignment
    {
        /// <summary>
        /// No Vertical position defined.
        /// </summary>
        None,
        /// <summary>
        /// Position at the top of the area available.
        /// </summary>
        Top,
        /// <summary>
        /// Position at the middle of the area available.
        /// </summary>
        Middle,
        /// <summary>
        /// Position at the bottom of the area available.
        /// </summary>
        Bottom
    }
    /// <summary>
    /// Used to assist the Views, Controllers and Presenters with the layout of their Controls
    /// and to position some payload elements appropriately.
    /// </summary>
    [Serializable]
    public enum HorizontalAlignment
    {
        /// <summary>
        /// No Horizontal position defined.
        /// </summary>
        None,
        /// <summary>
        /// Position at the left of the area available.
        /// </summary>
        Left,
        /// <summary>
        /// Position at the middle of the area available.
        /// </summary>
        Middle,
        /// <summary>
        /// Position at the right of the area available.
        /// </summary>
        Right
    }
    #endregion
    #region Payload
    /// <summary>
    /// Pass an Exception to a Plugin through this Payload.
    /// </summary>
    public partial class PluginMessageEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Exception to report; RaiseLogout asks the host to log the user out too.
        /// </summary>
        public System.Exception Exception { get; set; }
        public bool RaiseLogout { get; set; }
        #endregion
    }
    /// <summary>
    /// Pass Boolean data to and from a Plugin through this Payload.
    /// </summary>
    public partial class BooleanEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Value set by the handler and read back by the sender after the event.
        /// </summary>
        public bool Return { get; set; }
        #endregion
    }
    /// <summary>
    /// Request proxy information from the consuming firmware.
    /// </summary>
    public partial class OnlineProxyEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Handlers fill in the user name, password and optional domain for the given proxy
        /// address. ProxyAddress and Username are the same values as Url and UserName.
        /// </summary>
        public string ProxyAddress { get { return Url; } set { Url = value; } }
        public string Username { get { return UserName; } set { UserName = value; } }
        #endregion
    }
    /// <summary>
    /// Payload in order to notify the consuming firmware of a new Skin.
    /// </summary>
    public partial class OnlineSkinEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Skin sent by the server when it differs from the current one.
        /// </summary>
        public Skin CurrentSkin { get { return _skin; } set { _skin = value; } }
        #endregion
    }
    /// <summary>
    /// The Entity for the Online plugin or Service to pass a Command List over to the 
    /// consuming firmware.
    /// </summary>
    public class DataPayloadEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Reader the payload belongs to; AbortTransaction asks the host to end the transaction.
        /// </summary>
        public Guid ReaderID { get; set; }
        public bool AbortTransaction { get; set; }
        public DataPayload Payload { get; set; }
        #endregion
    }
    /// <summary>
    /// The Entity for the Device plugin to pass Card determining hardware information over to the
    /// consuming firmware.
    /// </summary>
    public class CardInsertedEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// ATR and serial read from the inserted card and the reader that holds it.
        /// </summary>
        public byte[] ATR { get; set; }
        public byte[] Serial { get; set; }
        public Guid ReaderID { get; set; }
        public DataPayload Payload { get; set; }
        #endregion
    }
    /// <summary>
    /// Signal an event to the conusming firmware.
    /// </summary>
    public partial class PluginEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Station the change applies to.
        /// </summary>
        public Guid StationID { get; set; }
        public bool SettingsChanged { get; set; }
        #endregion
    }
    /// <summary>
    /// Signal an event to the conusming firmware.
    /// </summary>
    public class PluginVersionEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Version reported by the plugin.
        /// </summary>
        public Version CurrentVersion { get; set; }
        #endregion
    }
    #endregion
}
