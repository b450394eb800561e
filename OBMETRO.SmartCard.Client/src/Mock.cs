/*
 * Implements the online, printer and data plugin interfaces with members that hold fixed or
 * caller-set values, so code that only reads plugin state can run without a server, printer or
 * card. The operation methods throw NotImplementedException. The one exception is
 * MockIClientDataBase.Data, which returns null, so a caller must not reach the others. The three
 * classes share no state, and each instance keeps its own property values. Only the data mock has
 * protected methods that raise its events.
 */
using System;
using System.Drawing;
using System.Xml;
using OBMETRO.SmartCard.Client.Plugins;
using OBMETRO.SmartCard.Client.Plugins.Json;

// ReSharper disable once CheckNamespace
namespace OBMETRO.SmartCard.Client
{
    /// <summary>
    /// Online plugin mock whose state properties are auto-properties with public setters, wider
    /// than the interface's getters, so a test sets Connected, ConnectedUrl, Status and the rest
    /// directly; no method here changes them.
    /// </summary>
    public class MockIClientOnlineBase : IClientOnlineBase
    {
        public bool AuthenticateUserPassword(Guid stationID, string userName, string password)
        {
            throw new NotImplementedException();
        }

        public ComponentVersionInfo[] CheckVersions(ComponentVersionInfo[] installedComponents)
        {
            throw new NotImplementedException();
        }

        public bool Ping()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// GetMenuText is not a member of IClientOnlineBase, so it is reachable only through a
        /// MockIClientOnlineBase reference.
        /// </summary>
        public string[] GetMenuText()
        {
            throw new NotImplementedException();
        }

        public void SetReaders(Guid[] readerIDs, string[] readerNames)
        {
            throw new NotImplementedException();
        }

        public void Start()
        {
            throw new NotImplementedException();
        }

        public void Stop()
        {
            throw new NotImplementedException();
        }

        public void ResetStation()
        {
            throw new NotImplementedException();
        }

        public bool Connected { get; set; }
        public string ConnectedUrl { get; set; }
        public Skin CurrentSkin { get; set; }
        public bool IsRunning { get; set; }
        /// <summary>
        /// Always null, so dereferencing RawSync on this mock throws NullReferenceException.
        /// </summary>
        public JsonSyncWrapper RawSync => null;
        /// <summary>
        /// Builds a new three-element array on every read, so changes a caller makes to the
        /// returned array are not seen by later reads.
        /// </summary>
        public string[] ReaderNames => new[] {"rëader","lécteur",""};
        /// <summary>
        /// Also rebuilt on every read: the first ID is always Guid.Empty, while the second comes
        /// from Guid.NewGuid and so differs between reads.
        /// </summary>
        public Guid[] ReaderIDs => new[] {Guid.Empty,Guid.NewGuid()};
        public string Mode { get; set; }
        public DateTime ServerDateTime { get; set; }
        public OnlineStatus Status { get; set; }

        public event EventHandler<OnlineStatusEventArgs> StatusChanged;
        public event EventHandler<OnlineProxyEventArgs> ProxyRequest;
        public event EventHandler<OnlineSkinEventArgs> SkinChange;
    }

    /// <summary>
    /// Printer mock whose get-only auto-properties have no initialiser and no constructor sets
    /// them, so they always read as defaults: null for PrinterName and PrinterImage, false for the
    /// flags and 0 for LastError.
    /// </summary>
    public class MockIClientPrinterBase : IClientPrinterBase
    {
        public string PrinterName { get; }
        public bool CanPrintDoubleSided { get; }
        public bool CanWriteSmartcard { get; }
        public int LastError { get; }
        public Bitmap PrinterImage { get;}
        public bool IsConnected { get; }
        /// <summary>
        /// Each printer operation from here on throws NotImplementedException, including Test and
        /// ErrorMessage, so only the properties can be read without an exception.
        /// </summary>
        public bool AbortDoc()
        {
            throw new System.NotImplementedException();
        }

        public bool EndDoc()
        {
            throw new System.NotImplementedException();
        }

        public bool EndPage()
        {
            throw new System.NotImplementedException();
        }

        public bool IsReaderPrinter(string readerName)
        {
            throw new System.NotImplementedException();
        }

        public void Print(CardPrintData frontData, CardPrintData backData)
        {
            throw new System.NotImplementedException();
        }

        public void ResetPrinter()
        {
            throw new System.NotImplementedException();
        }

        public void SetTopCoat(bool toFront, bool toBack)
        {
            throw new System.NotImplementedException();
        }

        public bool SmartcardContinue(bool okay)
        {
            throw new System.NotImplementedException();
        }

        public bool StartDoc(bool printFront, bool printBack)
        {
            throw new System.NotImplementedException();
        }

        public bool StartPage()
        {
            throw new System.NotImplementedException();
        }

        public bool Test()
        {
            throw new System.NotImplementedException();
        }

        public string ErrorMessage(int errorNum)
        {
            throw new System.NotImplementedException();
        }

        public void AddReaderName(string readerName)
        {
            throw new System.NotImplementedException();
        }
    }

    /// <summary>
    /// Data plugin mock that reports false for every capability flag, DisplayType.None for Display
    /// and 1 for DesiredOrder.
    /// </summary>
    public class MockIClientDataBase : IClientDataBase
    {
        public MockIClientDataBase() { }
        /// <summary>
        /// DriverName, DriverVersion and ShowTimeout are not members of IClientDataBase and are
        /// reached only through the mock type.
        /// </summary>
        public string DriverName { get; } = "";
        public double DriverVersion { get; } = 0d;
        /// <summary>
        /// No initialiser, so RegisteredATRs is null rather than empty, and iterating it throws
        /// NullReferenceException.
        /// </summary>
        public byte[][] RegisteredATRs { get; }
        public Guid StationID { get; set; }
        public void AbortTransaction(DataPayload payload)
        {
            throw new NotImplementedException();
        }

        public bool CanProcess(byte[] cardSerial, byte[] cardATR)
        {
            throw new NotImplementedException();
        }

        public string GetCSVHeader(DataPayload incomingPayload)
        {
            throw new NotImplementedException();
        }

        public string GetDataAsCSV(DataPayload incomingPayload)
        {
            throw new NotImplementedException();
        }

        public void WriteAsXML(DataPayload incomingPayload, XmlWriter xmlWriter)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The one method in this class that does not throw; it returns null, so a caller gets no
        /// Control to add to its messages Control.
        /// </summary>
        public System.Windows.Forms.Control Data(DataPayload incomingPayload)
        {
            return null;
        }

        public void Lock()
        {
            throw new NotImplementedException();
        }

        public void Unlock()
        {
            throw new NotImplementedException();
        }

        public DataPayload CardInserted(byte[] cardSerial, byte[] cardATR, Guid readerID)
        {
            throw new NotImplementedException();
        }

        public DataPayload ProcessCommandList(DataPayload incomingPayload, Guid readerID)
        {
            throw new NotImplementedException();
        }

        public DataPayload ProcessSwipeCommandList(DataPayload incomingPayload, Guid readerID)
        {
            throw new NotImplementedException();
        }

        public bool ShowTimeout { get; } = false;
        public bool CanDisable { get; } = false;
        public bool CanSwipe { get; } = false;
        public bool CanSave { get; } = false;
        public bool CanPrint { get; } = false;
        /// <summary>
        /// An empty array rather than null, so enumerating it runs zero iterations.
        /// </summary>
        public Rectangle[] ButtonSections { get; } = new Rectangle[] { };
        /// <summary>
        /// Starts false, which by the interface's contract stops any later Data Plugin being
        /// activated by the commands being processed.
        /// </summary>
        public bool ContinueProcessing { get; set; } = false;
        public int DesiredOrder { get; } = 1;
        /// <summary>
        /// String for disable check box.
        /// </summary>
        public string DisableText { get; } = "";
        public DisplayType Display { get; } = DisplayType.None;
        public bool Enabled { get; set; } = false;
        public bool Locked { get; set; } = false;
        /// <summary>
        /// Grayed watermark displayed in background of data frame.
        /// </summary>
        public string WaterMarkText { get; } = "";

        public Image[] CardImages(DataPayload incomingPayload)
        {
            throw new NotImplementedException();
        }

        public string[] CardImageNames()
        {
            throw new NotImplementedException();
        }

        public void SetCardImages(NamedImage[] images)
        {
            throw new NotImplementedException();
        }

        // ReSharper disable once MemberCanBeProtected.Global
        public event EventHandler<DataPluginPayloadEventArgs> PrintClick;

        /// <summary>
        /// Copies the delegate to a local before the null-conditional call, so a concurrent
        /// unsubscribe cannot leave it null mid-call; with no subscribers nothing is raised, and
        /// the sender is always this instance.
        /// </summary>
        protected virtual void OnPrintClick(DataPluginPayloadEventArgs e)
        {
            var handler = PrintClick;
            handler?.Invoke(this, e);
        }

        // ReSharper disable once MemberCanBeProtected.Global
        public event EventHandler<DataPluginPayloadEventArgs> SaveClick;

        /// <summary>
        /// Same pattern for SaveClick; both raisers are protected virtual, so a derived mock can
        /// raise or override them.
        /// </summary>
        protected virtual void OnSaveClick(DataPluginPayloadEventArgs e)
        {
            var handler = SaveClick;
            handler?.Invoke(this, e);
        }
    }
}
