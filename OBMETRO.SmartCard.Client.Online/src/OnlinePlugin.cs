using Microsoft.Win32;
using OBMETRO.SmartCard.Client.Plugins;
using OBMETRO.SmartCard.Client.Plugins.Json;
using OBMETRO.Tracing;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace OBMETRO.SmartCard.Client.Online
{
    /// <summary>
    /// this class is responsible for handling all processing of the smartcard and collection
    /// relating to the OBMETRO Online web system
    /// </summary>
    public class OnlinePlugin : ClientOnlineBase
    {
        #region Private variables
        /// <summary>
        /// Sync object that performs all work
        /// </summary>
        private JsonSyncWrapper _sync = null;

        /// <summary>
        /// Version number of main app
        /// </summary>
        private Version _mainAppVer = null;

        /// <summary>
        /// Static string information about computer
        /// </summary>
        private string _userData = null;

        /// <summary>
        /// Data about heartbeat
        /// </summary>
        private HeartbeatInfo _heartbeatInfo = null;

        /// <summary>
        /// connected to server
        /// </summary>
        private bool _connected = true;

        /// <summary>
        /// Has the checker thread been started
        /// </summary>
        private bool _started = false;

        /// <summary>
        /// Current skin we are using
        /// </summary>
        private Skin _currentSkin = null;

        /// <summary>
        /// Skin ID we are using
        /// </summary>
        private Guid _skinID = Guid.Empty;

        /// <summary>
        /// Thread that checks the registered card readers
        /// </summary>
        private Thread _checkerThread = null;

        /// <summary>
        /// Thread that runs if the plugin fails to connect
        /// </summary>
        private Thread _reconnectThread = null;

        /// <summary>
        /// Flag that indicates if the reconnect thread is running
        /// </summary>
        private bool _reconnecting = false;

        /// <summary>
        /// Configuration object that holds onto settings
        /// </summary>
        private Config _config = null;

        /// <summary>
        /// List of ATR's registered for this installation
        /// </summary>
        private List<ATR> _atrs = new List<ATR>();

        /// <summary>
        /// Last time the server date/time sensor was run
        /// </summary>
        private DateTime _serverDateTime = DateTime.UtcNow;

        /// <summary>
        /// Type of processing the workstation is set for
        /// </summary>
        private string _mode = string.Empty;

        /// <summary>
        /// Last time we successfully polled the server
        /// </summary>
        private DateTime _lastHeartbeat = DateTime.MinValue;

        /// <summary>
        /// All proxies that might be used
        /// </summary>
        private List<ProxyData> _proxies = new List<ProxyData>();

        /// <summary>
        /// URL to use
        /// </summary>
        private string _url = string.Empty;

        private string URL
        {
            get { return _url; }
            set
            {
                // has a NEW value been set?
                if (!_url.Equals(value, StringComparison.OrdinalIgnoreCase))
                {
                    // assign new value
                    _url = value;

                    // ripple change through to proxies
                    foreach (var proxy in _proxies)
                    {
                        // Every ProxyData must point at the same root, otherwise the speed
                        // comparison between routes would be meaningless.
                        proxy.URL = _url;
                    }

                    // figure out proxy
                    FigureOutProxy();
                }
            }
        }

        private string ProxyAddresses
        {
            set
            {
                // Entries are split on single spaces only, so doubled or trailing spaces produce
                // empty entries. Those are skipped below.
                string[] entries = value.Split(new char[] { ' ' });

                // The whole list is rebuilt on every assignment. Earlier ProxyData objects and
                // their sync objects are dropped.
                _proxies.Clear();

                foreach (string entry in entries)
                {
                    if (!string.IsNullOrEmpty(entry))
                    {
                        // Any entry beginning with "system" (any case) uses the system proxy
                        // settings. "systemregistry" additionally turns on UseRegistryProxy.
                        if (entry.StartsWith("system", StringComparison.OrdinalIgnoreCase))
                        {
                            // use system config
                            ProxyData pd = new ProxyData(URL, true);
                            pd.Plugin = this;

                            // The "registry" suffix is matched case-sensitively, unlike the
                            // "system" prefix.
                            if (entry.EndsWith("registry"))
                            {
                                pd.UseRegistryProxy = true;
                            }

                            _proxies.Add(pd);
                        }
                        else if (entry.Equals("none", StringComparison.OrdinalIgnoreCase))
                        {
                            // no proxy
                            ProxyData pd = new ProxyData(URL, string.Empty);
                            pd.Plugin = this;

                            _proxies.Add(pd);
                        }
                        else
                        {
                            // proxy set
                            ProxyData pd = new ProxyData(URL, entry);
                            pd.Plugin = this;

                            _proxies.Add(pd);
                        }

                    }
                }

                // Discovery restarts after every list change, so the connection is always chosen
                // from the current list.
                FigureOutProxy();
            }
        }

        /// <summary>
        /// Used to find the fastest proxy to the server
        /// </summary>
        private void FigureOutProxy()
        {
            // reset the sync system
            _sync = null;

            // back to wait mode
            base.Status = OnlineStatus.ProxyWait;

            // reset time
            _lastProxyCheck = DateTime.Now;

            // run start
            foreach (var pd in _proxies)
            {
                // One background thread per proxy probes all routes in parallel. The pick is made
                // in StopProxyDiscoveryCall when the last of them finishes.
                Thread checker = new Thread(new ParameterizedThreadStart(FindProxy));

                checker.IsBackground = true;
                checker.Name = "Proxy Checker for " + pd.Description;

                // start it
                checker.Start(pd);
            }
        }

        private event EventHandler StartProxyDiscovery;
        private event EventHandler StopProxyDiscovery;

        /// <summary>
        /// Runs a discovery operation
        /// </summary>
        /// <param name="data">ClientData to use</param>
        private void FindProxy(object data)
        {
            // Raising StartProxyDiscovery increments _threadsRunning. It must happen before any
            // work, so the count covers this thread until StopProxyDiscovery is raised at the end.
            EventHandler handler = StartProxyDiscovery;

            if (handler != null)
            {
                handler(this, new EventArgs());
            }

            if (data is ProxyData)
            {
                ProxyData pd = (ProxyData)data;

                pd.Started = DateTime.Now;

                // do process
                pd.DetermineProxy();

                pd.Finished = DateTime.Now;

                string desc = string.Empty;

                // sleep if configured to
                Thread.Sleep(_startTimeout);

                if (pd.Connected)
                {
                    desc = string.Format("Proxy {0} connected okay in {1}", pd.Description, pd.Finished - pd.Started);
                    Tracing.Tracing.Trace(TraceLevel.Verbose, desc);
                }
                else
                {
                    desc = string.Format("Proxy {0} NOT connected {1}", pd.Description, pd.Finished - pd.Started);
                    Tracing.Tracing.Trace(TraceLevel.Verbose, "failed to connect via proxy {0} in {1}", pd.Description, pd.Finished - pd.Started);
                }

                // show message
                EventHandler<PluginMessageEventArgs> show = ShowMessage;
                if (show != null)
                {
                    show(this, new PluginMessageEventArgs(this, desc));
                }
            }

            // This is always raised, even when data is not a ProxyData, so the running count is
            // decremented once for each increment.
            handler = StopProxyDiscovery;

            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        /// <summary>
        /// Stops the Proxy discover routine being run
        /// if all the threads close without connecting, then we default back to none
        /// </summary>
        private void StopProxyDiscoveryCall(object sender, EventArgs e)
        {
            Tracing.Tracing.Trace(TraceLevel.Info, "Enter");
            try
            {
                lock (_locker)
                {
                    // The decrement and the zero test share _locker with the increment, so only
                    // one thread sees zero and performs the selection.
                    _threadsRunning--;

                    // only do when 0
                    if (_threadsRunning == 0)
                    {
                        ProxyData best = null;

                        foreach (var pd in _proxies)
                        {
                            if (pd.Connected)
                            {
                                // The lowest Speed among connected routes wins. On a tie, the
                                // earlier entry in _proxies is kept.
                                if (best == null || pd.Speed < best.Speed)
                                {
                                    best = pd;
                                }
                            }
                        }

                        string message = string.Empty;

                        if (best != null)
                        {
                            // _sync is replaced by the winner's sync object. The mode kept in
                            // _mode is therefore copied onto it, because a mode set earlier went
                            // to the previous object.
                            _sync = best.Sync;
                            _sync.Mode = _mode;

                            _currentProxy = best;
                            _connected = true;
                            // Clearing _reconnecting ends ReconnectRunner's loop after its current
                            // sleep and discovery pass.
                            _reconnecting = false;

                            // change state to connected
                            base.Status = OnlineStatus.Online;

                            message = string.Format("Fastest proxy is {0}", best.Description);
                            Tracing.Tracing.Trace(TraceLevel.Verbose, message);
                        }
                        else
                        {
                            // With no connected route, _sync stays null. The Offline status
                            // then starts the reconnect thread from DoStatusChanged.
                            _sync = null;

                            // set connected
                            _connected = false;

                            // change state to disconnected
                            base.Status = OnlineStatus.Offline;

                            message = "Unable to connect to any service";
                            OBMETRO.Tracing.Tracing.Trace(OBMETRO.Tracing.TraceLevel.Error, message);
                        }

                        // show message
                        EventHandler<PluginMessageEventArgs> show = ShowMessage;
                        if (show != null)
                        {
                            show(this, new PluginMessageEventArgs(this, message));
                        }
                    }
                }
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Info, "Leave");
            }
        }

        /// <summary>
        /// Starts the Proxy discover routine being run
        /// </summary>
        private void StartProxyDiscoveryCall(object sender, EventArgs e)
        {
            Tracing.Tracing.Trace(TraceLevel.Info, "Enter");
            try
            {
                lock (_locker)
                {
                    // Paired with the decrement in StopProxyDiscoveryCall. Both sides must use
                    // _locker or the zero test can be missed.
                    _threadsRunning++;
                }
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Info, "Leave");
            }
        }

        /// <summary>
        /// Random number generator
        /// </summary>
        private Random _rand = new Random((int)DateTime.Now.Ticks);

        /// <summary>
        /// Locker to stop access to thread count change
        /// </summary>
        private object _locker = new object();

        /// <summary>
        /// Threads that are currently running
        /// </summary>
        private int _threadsRunning = 0;

        /// <summary>
        /// Current processing proxy
        /// </summary>
        private ProxyData _currentProxy = null;

        /// <summary>
        /// Date time we last check the proxies
        /// </summary>
        private DateTime _lastProxyCheck = DateTime.MinValue;

        /// <summary>
        /// Start timeout
        /// </summary>
        private int _startTimeout = 500;
        #endregion Private variables

        #region Constant texts
        /// <summary>
        /// Caption of the Module, needs to be constant for each version
        /// </summary>
        public readonly string SERVICE_DESCRIPTION = "OBMETRO Online Smartcard v";

        /// <summary>
        /// Disable Text
        /// </summary>
        public readonly string DISABLE_TEXT = "Disabling this plugin will stop smartcard data from being processed when needed.";

        /// <summary>
        /// Watermark to use on the receipts
        /// </summary>
        public readonly string WATERMARK_TEXT = "Online Watermark";

        /// <summary>
        /// Desired order in application
        /// It is assumed that each module will define this uniquely.
        /// </summary>
        public readonly int DESIRED_ORDER = 1;
        #endregion Constant texts

        #region Registry Settings Location

        /// <summary>
        /// Where we set our registry values
        /// </summary>
        private readonly string REG_SETTING_KEY = @"Software\Reference Point\SmartcardClient\Plugins\Online";

        #endregion Registry Settings Location

        /// <summary>
        /// Default Constructor
        /// </summary>
        public OnlinePlugin()
        {
            // we need to click off of the events
            Tracing.Tracing.Trace(TraceLevel.Info, "Enter");
            // The status handler and the discovery handlers are attached before LoadConfig,
            // because loading the config starts discovery threads that raise these events.
            try
            {
                // default to connecting
                base.Status = OnlineStatus.Retrying;

                // need to handle status chages
                base.StatusChanged += this.DoStatusChanged;

                StartProxyDiscovery += new EventHandler(StartProxyDiscoveryCall);
                StopProxyDiscovery += new EventHandler(StopProxyDiscoveryCall);

                // load settings
                LoadConfig();

                // update settings
                this.UpdateSettings();

                // The reconnect thread is only created here. It is started on the first
                // Offline status in DoStatusChanged.
                _reconnectThread = new Thread(new ThreadStart(ReconnectRunner));

                _reconnectThread.IsBackground = true;
                _reconnectThread.Name = @"Online Plugin Reconnect Thread";

                // start plugin
                this.Enabled = true;
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Info, "Leave");
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~OnlinePlugin()
        {
            // need to remove connections
            Tracing.Tracing.Trace(TraceLevel.Info, "Enter");
            try
            {
                // This only flags the checker loop to end. The thread itself finishes after its
                // current sleep.
                if (this.IsRunning) this.Stop();
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Info, "Leave");
            }
        }

        /// <summary>
        /// Handles what to do when the status changes
        /// </summary>
        private void DoStatusChanged(object sender, OnlineStatusEventArgs e)
        {
            Tracing.Tracing.Trace(TraceLevel.Info, "Enter");
            try
            {
                // We are connected
                if (e.Status == OnlineStatus.Online)
                {
                    // get server time
                    GetServerDateTime();

                    // gather ATRs
                    GatherATRs();

                    // clear skin
                    _currentSkin = null;

                    // get skin
                    Skin skin = this.CurrentSkin;
                }

                // we have just lost our connection
                if (e.Status == OnlineStatus.Offline)
                {
                    // With the list empty, CanProcess returns false for every card while
                    // disconnected.
                    _atrs.Clear();

                    // start reconnect thread if not running
                    if (!_reconnecting)
                    {
                        try
                        {
                            // A Thread can be started only once. A thread that has already run
                            // throws, and the catch replaces it with a new thread.
                            _reconnectThread.Start();
                        }
                        catch (Exception)
                        {
                            // restart reconnect thread
                            _reconnectThread = new Thread(this.ReconnectRunner);

                            _reconnectThread.IsBackground = true;
                            _reconnectThread.Name = "Online Plugin Reconnect Thread";

                            _reconnectThread.Start();
                        }
                    }
                }
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Info, "Leave");
            }
        }

        /// <summary>
        /// Gathers the ATR's for the system
        /// </summary>
        private void GatherATRs()
        {
            Tracing.Tracing.Trace(TraceLevel.Info, "Enter");
            try
            {
                try
                {
                    // check proxy
                    if (_sync != null && !string.IsNullOrEmpty(_sync.Url ) )
                    {
                        // get ATR data
                        byte[][] incData = _sync.GetCardATRData();
                        
                        OBMETRO.Tracing.Tracing.Trace(OBMETRO.Tracing.TraceLevel.Verbose, "found [{0}] ATRs", incData == null ? "null" : incData.Length.ToString() );

                        // we are NOT empty
                        if (incData != null && incData.Length > 0)
                        {
                            // clear
                            _atrs.Clear();

                            // loop and fill list
                            foreach (var data in incData)
                            {
                                // Each server entry becomes one ATR. RegisteredATR is what is
                                // logged and reported, while CanProcess matches against ShortATR.
                                ATR newATR = new ATR(data);
                                _atrs.Add(newATR);

                                OBMETRO.Tracing.Tracing.TraceSpecial("ATRS", SharedHelpers.ByteArrayToHexString( newATR.RegisteredATR ) );
                            }
                        }
                    }
                }
                catch (System.Net.WebException)
                {
                    // On a WebException the existing list is kept, and Enabled is still
                    // re-evaluated from it below.
                    Tracing.Tracing.Trace(TraceLevel.Verbose, "failed to connect");
                }

                // set enabled by whether atrs loaded
                Enabled = (_atrs != null && _atrs.Count > 0);
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Info, "Leave");
            }
        }

        /// <summary>
        /// Gets the time right from server, falls back to computer date/time
        /// </summary>
        private void GetServerDateTime()
        {
            Tracing.Tracing.Trace(TraceLevel.Info, "Enter");
            try
            {
                // The server time is used only when connected. A WebException falls through to the
                // local UTC clock.
                if (this.Connected && _sync != null)
                {
                    try
                    {
                        _serverDateTime = _sync.GetServerTime();
                        return;
                    }

                    catch (System.Net.WebException) { }
                }

                _serverDateTime = DateTime.UtcNow;
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Info, "Leave");
            }
        }

        /// <summary>
        /// Load up the configuration for this plugin
        /// </summary>
        private void LoadConfig()
        {
            Tracing.Tracing.Trace(TraceLevel.Info, "Enter");
            try
            {
                try
                {
                    _config = (Config)ConfigurationManager.GetSection("OnlineOBMETROConfig");

                    // The start timeout is taken before the proxies are set, so the discovery
                    // threads started below already use the configured delay.
                    _startTimeout = _config.StartTimeout;

                    URL = _config.UrlRoot;
                    ProxyAddresses = _config.ProxyAddresses + " " + (_config.UseNoProxy ? "none " : "") + (_config.UseSystemProxy ? "system" + (_config.UseRegistryProxy ? "registry" : "") + " " : "");
                }
                catch (Exception ex)
                {
                    Tracing.Tracing.Trace(TraceLevel.Error, "Unable to load Config\r\nMsg [{0}]\r\nSrc [{1}]\r\nST [{2}]", ex.Message, ex.Source, ex.StackTrace);
                    // The defaults stand in, so the plug-in is still made and its threads have
                    // their intervals.
                    _config = new Config();
                    Tracing.Tracing.TraceSpecial(@"ONLINECFG", "Type = [{0}]\r\nAssembly = [{1}]\r\nFull Name = [{2}]", _config.GetType().ToString(), Assembly.GetAssembly(_config.GetType()).EscapedCodeBase, Assembly.GetAssembly(_config.GetType()).FullName);
                }
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Info, "Leave");
            }
        }

        /// <summary>
        /// Gets the computers MAC address
        /// </summary>
        /// <returns>computers MAC address</returns>
        private static string GetMACAddress()
        {
            Tracing.Tracing.Trace(TraceLevel.Info, "Enter");
            try
            {
                NetworkInterface[] adapterArray = NetworkInterface.GetAllNetworkInterfaces();

                // we got some
                if (adapterArray != null && adapterArray.Length > 0)
                {
                    // The first adapter in enumeration order is used, whatever its type.
                    // PhysicalAddress.ToString gives hex digits without separators.
                    return adapterArray[0].GetPhysicalAddress().ToString();
                }

                // else return empty
                return string.Empty;
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Info, "Leave");
            }
        }

        /// <summary>
        /// Gets our main applications version number
        /// </summary>
        private Version MainAppVersion
        {
            get
            {
                if (_mainAppVer == null)
                {
                    try
                    {
                        string fullPath = System.IO.Path.GetFullPath(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);

                        fullPath = System.IO.Path.GetDirectoryName(fullPath);

                        int index = fullPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar);

                        fullPath = fullPath.Substring(0, index + 1);

                        Assembly assem = Assembly.LoadFile(fullPath + "WindowsClient35.exe");

                        _mainAppVer = assem.GetName().Version;
                    }
                    catch
                    {
                    }
                }

                return _mainAppVer;
            }
        }

        /// <summary>
        /// Called before the server sees the instructions to remove local return instructions
        /// </summary>
        /// <param name="commands">commands to process</param>
        /// <param name="transactionId">transaction id</param>
        /// <returns>commands after processing</returns>
        private SmartcardCommand[] PreProcessCommands(SmartcardCommand[] commands, ref Guid? transactionId)
        {
            Tracing.Tracing.Trace(TraceLevel.Info, "Enter ({0}, {1})", commands.Length, transactionId);
            try
            {
                List<SmartcardCommand> outCommands = new List<SmartcardCommand>();

                // empty, means "we are done"
                if (commands.Length == 0)
                {
                    SmartcardCommand finished = new SmartcardCommand();

                    finished.SetCommandType(CommandType.Finished);
                    finished.Message = "Done";

                    // add to list
                    outCommands.Add(finished);
                }
                else
                {
                    foreach (var command in commands)
                    {
                        // capture so we can send back
                        transactionId = command.TransactionID;

                        switch (command.GetCommandType())
                        {
                            // dump out skin guid
                            case CommandType.SkinChange:
                                // A SkinChange message must hold a GUID string, otherwise the Guid
                                // constructor throws. SkinChange commands are consumed here and
                                // never forwarded to the card.
                                Guid newSkinID = new Guid(command.Message);

                                // make sure they are different
                                if (_skinID != newSkinID)
                                {
                                    _currentSkin = null;
                                    _skinID = newSkinID;

                                    // get new skin
                                    var s = this.CurrentSkin;

                                    // fire off event
                                    SkinChange?.Invoke(this, new OnlineSkinEventArgs(s));
                                }
                                break;

                            default:
                                // add to list
                                outCommands.Add(command);
                                break;
                        }
                    }
                }

                return outCommands.ToArray();
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Info, "Leave");
            }
        }

        /// <summary>
        /// Gets the static user data about the computer.  We get this seperate from
        /// the Heartbeat process as it is essentially static for the duration of the execution
        /// so there is no point in getting it each time
        /// </summary>
        private string UserData
        {
            get
            {
                // get only once
                if (String.IsNullOrEmpty(_userData))
                    _userData = string.Format("{0}\r\n{1}\r\n{2}", GetMACAddress(), Environment.UserDomainName, Environment.UserName);

                return _userData;
            }
        }

        /// <summary>
        /// Function that runs the checker thread that does the heartbeart
        /// </summary>
        private void CheckerThreadRunner()
        {
            // loop while we are started; Start sets the flag, so a Stop that comes before this
            // thread runs still counts
            while (_started)
            {
                // Heartbeats are skipped while disabled or disconnected, but the loop keeps
                // running and sleeping.
                if (this.Enabled && this.Connected)
                {
                    if (_sync != null)
                    {
                        // card readers registered
                        List<Guid> registerReaderIDs = new List<Guid>();
                        List<string> registerReaderNames = new List<string>();

                        // build lists of readers
                        foreach (var reader in _sync.CardReaders)
                        {
                            registerReaderIDs.Add(reader.ReaderID);
                            registerReaderNames.Add(reader.Description);
                        }

                        // A failed heartbeat goes offline, as a failed call does, and leaves the
                        // thread running.
                        try
                        {
                            HeartbeatInfo data = _sync.DoHeartbeat(SERVICE_DESCRIPTION, this.StationID, UserData);
                            _lastHeartbeat = DateTime.UtcNow;
                        }
                        catch (Exception ex)
                        {
                            Tracing.Tracing.Trace(TraceLevel.Error, "Heartbeat failed: msg [{0}]", ex.Message);
                            base.Status = OnlineStatus.Offline;
                        }
                    }
                }

                // run the handshake at the configured interval
                int sleep = (int)_config.HeartbeatIntervalTime;

                // sleep for milliseconds
                Thread.Sleep(sleep);
            }

            // thread ending, so we ain't connected anymore
            base.Status = OnlineStatus.Retrying;
        }

        /// <summary>
        /// Reconnect runner
        /// </summary>
        private void ReconnectRunner()
        {
            // _reconnecting stays true until a route is found in StopProxyDiscoveryCall. That
            // keeps DoStatusChanged from starting a second runner.
            _reconnecting = true;

            while (_reconnecting)
            {
                int sleep = (int)_config.ReconnectIntervalTime;

                // show message saying we are reconnecting
                EventHandler<PluginMessageEventArgs> show = ShowMessage;
                if (show != null)
                {
                    // The interval is shown in whole seconds, rounded down. For example, 30000 ms
                    // shows 30 and 1500 ms shows 1.
                    show(this, new PluginMessageEventArgs(this, string.Format("Reconnecting in {0} seconds.", Math.Floor(sleep / 1000.0))));
                }

                Thread.Sleep(sleep);

                // Each pass restarts discovery over every configured proxy.
                FigureOutProxy();
            }
        }
        #region Public Events
        /// <summary>
        /// If we have a generic requets to acess the internet
        /// </summary>
        public override event EventHandler<OnlineProxyEventArgs> ProxyRequest;

        /// <summary>
        /// A route's wrapper asks this plug-in's ProxyRequest handlers for proxy credentials. They
        /// are read when the wrapper asks, so a handler added after the constructor still counts.
        /// </summary>
        internal void HandOnProxyRequest(JsonSyncWrapper sync)
        {
            sync.ProxyRequest += (sender, e) =>
            {
                EventHandler<OnlineProxyEventArgs> handler = ProxyRequest;
                if (handler != null)
                    handler(this, e);
            };
        }

        /// <summary>
        /// Marks an skin change in data columns
        /// </summary>
        public override event EventHandler<OnlineSkinEventArgs> SkinChange;

        /// <summary>
        /// Marks a print click occurrance in the database
        /// </summary>
        public override event EventHandler<DataPluginPayloadEventArgs> PrintClick;

        /// <summary>
        /// Marks a xml write click occurrance in the database
        /// </summary>
        public override event EventHandler<DataPluginPayloadEventArgs> SaveClick;

        /// <summary>
        /// We want to display a message regarding a general item
        /// </summary>
        public override event EventHandler<PluginMessageEventArgs> ShowMessage;

        #endregion Public Events

        #region Public Interface
        /// <summary>
        /// Authenticates the user with a password
        /// </summary>
        /// <param name="stationID">ID of the calling Station</param>
        /// <param name="userName">User Name to authenticate with</param>
        /// <param name="password">Password to authenticate with</param>
        /// <returns>True if the user/password combo passes, else false</returns>
        public override bool AuthenticateUserPassword(Guid stationID, string userName, string password)
        {
            // Returns false without contacting the server whenever no route is chosen.
            if (_sync != null && Connected)
                return _sync.AuthUserPass(stationID, userName, password);

            return false;
        }

        /// <summary>
        /// Gets the list of component version info data
        /// </summary>
        /// <param name="installedComponents">installed Components to check</param>
        /// <returns>list of updated components</returns>
        public override ComponentVersionInfo[] CheckVersions(ComponentVersionInfo[] installedComponents)
        {
            // Returns null when no sync object exists, but an empty array when one exists and is
            // disconnected.
            if (_sync != null)
            {
                if (Connected)
                    return _sync.CheckComponentVersions(installedComponents);
                else
                    return new ComponentVersionInfo[0] { };
            }

            return null;
        }

        /// <summary>
        /// Gets the flag that indicates if we are connected to a service
        /// </summary>
        /// <returns>true if we are connected</returns>
        public override bool Connected
        {
            get
            {
                // Both flags are needed. SetReaders can clear _connected while a sync object is
                // still held.
                return (_connected && _sync != null);
            }
        }

        /// <summary>
        /// URL that the Connected variable refers to
        /// </summary>
        public override string ConnectedUrl
        {
            get
            {
                return Connected && _sync != null ? URL : string.Empty;
            }
        }

        /// <summary>
        /// Gets the "current skin stuctured object" which guides the data columns on how they can maneuvre
        /// </summary>
        /// <returns></returns>
        public override Skin CurrentSkin
        {
            get
            {
                // we don't have the skin object, so let's go get it
                if (_currentSkin == null && _sync != null)
                    _currentSkin = _sync.GetSkin(this.StationID);

                return _currentSkin;
            }
        }

        /// <summary>
        /// Returns true if the plugin is running (isn't enabled by default)
        /// </summary>
        /// <returns>True if running</returns>
        public override bool IsRunning
        {
            get
            {
                // checker thread is started but thread not running
                return (this.Enabled && _checkerThread != null && _checkerThread.IsAlive);
            }
        }

        /// <summary>
        /// Gets the current SERVER DATE/TIME structure
        /// </summary>
        public override DateTime ServerDateTime
        {
            get
            {
                // Each read queries the server when connected. It is not the value cached in
                // _serverDateTime.
                if (_sync != null && _sync.IsConnected)
                    return _sync.GetServerTime();

                return DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Begins operation of the plugin engine
        /// </summary>
        public override void Start()
        {
            // A live checker is never doubled: one that a Stop has not ended yet runs on. A
            // finished one is replaced below.
            _started = true;
            if (_checkerThread != null && _checkerThread.IsAlive) return;

            if (_checkerThread != null)
            {
                _checkerThread = null;

                // clean up
                GC.Collect();
            }

            // start thread
            _checkerThread = new Thread(new ThreadStart(this.CheckerThreadRunner));
            _checkerThread.Name = "Online Checker Thread";
            _checkerThread.IsBackground = true;
            _checkerThread.Start();
        }

        /// <summary>
        /// Stops operation of the plugin engine
        /// </summary>
        public override void Stop()
        {
            // end became stopped
            _started = false;
        }

        /// <summary>
        /// gets/sets the flag that indicates whether the plugin should process information
        /// </summary>
        /// <returns>true if the plugin processes information</returns>
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }

            set
            {
                Tracing.Tracing.Trace(TraceLevel.Info, "Set Enter");
                try
                {
                    // acts as a gate keeper, if we are NOT enabled and they are enabling
                    // then we can allow them
                    // likewise, if they are assigning the same value as currently is assigned then doesn't need further action
                    if (Enabled != value)
                    {
                        base.Enabled = value;

                        // start or stop
                        if (value)
                            Start();
                        else
                        {
                            Stop();
                            // Disabling reports Offline regardless of the connection state.
                            Status = OnlineStatus.Offline;
                        }
                    }
                }
                finally
                {
                    Tracing.Tracing.Trace(TraceLevel.Info, "Set Leave");
                }
            }
        }

        /// <summary>
        /// Tells the plugin to reset it's station so next transaction is it's first
        /// </summary>
        public override void ResetStation()
        {
            if (_sync != null)
                _sync.ResetStation(this.StationID);
        }

        /// <summary>
        /// Tells the plugin to abort the server's current transaction (generaly because of a card reset
        /// </summary>
        /// <param name="payload">DataPayload to abort</param>
        public override void AbortTransaction(DataPayload payload)
        {
        }

        #region Visual Interface

        /// <summary>
        /// Gets the array of sections that the buttons occupy (eg button at 0 button row 0 and button width 2)
        /// Buttons are spaced based on this array.  Coordinate is in the format of (Button Index, Button Row) and Size is in Button Widths (which is how many
        /// are required for that button)
        /// </summary>
        public override Rectangle[] ButtonSections { get { return new Rectangle[] { }; } }

        #endregion Visual Interface
        #region CanProcess / CanPrint / CanSave / CanSwipe

        /// <summary>
        /// Gets a flag that indicates whether this plugin can print data
        /// </summary>
        public override bool CanPrint { get { return false; } }

        /// <summary>
        /// Gets a flag that indicates whether this plugin can process the supplied card
        /// </summary>
        /// <param name="cardSerial">Serial number of the card</param>
        /// <param name="cardATR">ATR of the card</param>
        /// <returns>true if the card can be processed</returns>
        public override bool CanProcess(byte[] cardSerial, byte[] cardATR)
        {
            Tracing.Tracing.Trace(TraceLevel.Info, "Enter ({0}, {1})", SharedHelpers.ByteArrayToHexString(cardSerial), SharedHelpers.ByteArrayToHexString(cardATR));
            try
            {
                // only if we are enabled
                if (Enabled && Connected)
                {
                    foreach (var atr in _atrs)
                    {
                        // A card is accepted only while enabled and connected, and only if its ATR
                        // equals a ShortATR byte for byte.
                        if (SharedHelpers.ByteArrayCompare(cardATR, atr.ShortATR))
                            return true;
                    }
                }

                return false;
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Info, "Leave");
            }
        }

        /// <summary>
        /// Gets a flag that indicates whether this plugin can save data
        /// </summary>
        public override bool CanSave { get { return false; } }

        /// <summary>
        /// Gets a flag that indicates whether this plugin can process a swipe card
        /// </summary>
        /// <example>Rider Id/Crew Id card within the web client</example>
        public override bool CanSwipe { get { return false; } }

        #endregion CanProcess / CanPrint / CanSave / CanSwipe

        /// <summary>
        /// Returns the images for theis card
        /// </summary>
        /// <param name="incomingPayload">DataPayload from which to base images on</param>
        /// <returns>Images of Card, empty array if no images</returns>
        public override Image[] CardImages(DataPayload incomingPayload)
        {
            // return Empty Set
            return new Image[] { };
        }

        /// <summary>
        /// Returns the list of CardImage names that will be requested in CardImages
        /// both arrays will return the same number of elements
        /// </summary>
        /// <returns>list of CardImage names that will be requested in CardImages</returns>
        public override string[] CardImageNames()
        {
            // return Empty Set
            return new string[] { };
        }

        /// <summary>
        /// A card has been inserted
        /// </summary>
        /// <param name="cardSerial">Serial Number of the card</param>
        /// <param name="cardATR">ATR of the card</param>
        /// <param name="readerID">ID of the reader</param>
        /// <returns>DataPayload containing original data and any commands to be sent to the smartcard or null to end processing</returns>
        /// <remarks>The expectation is that the first command will be a COLDRESET, the purpose of this command is to despatch the command received from the card
        /// The ProcessResponse should strip the first command and then start sending the appropriate commands</remarks>
        public override DataPayload CardInserted(byte[] cardSerial, byte[] cardATR, Guid readerID)
        {
            Tracing.Tracing.Trace(TraceLevel.Info, "Enter ({0}, {1}, {2})", SharedHelpers.ByteArrayToHexString(cardSerial), SharedHelpers.ByteArrayToHexString(cardATR), readerID.ToString());
            try
            {
                if (_sync != null)
                {
                    // create payload
                    DataPayload payload = new DataPayload();

                    // is it t1?
                    payload.IsT1 = SharedHelpers.IsT1(cardATR);

                    // save card serial to payload
                    payload.CardSerial = cardSerial;


                    // dump request to server
                    var cmds = _sync.CardInserted(payload.CardSerial, cardATR, this.StationID, readerID);

                    // assign back
                    payload.CommandList = cmds;

                    // Processing starts at stage 1 of 1. ProcessCommandList increments StageAt on
                    // each round.
                    payload.StageAt = 1;
                    payload.StageMax = 1;

                    return payload;
                }

                return null;
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Info, "Leave");
            }
        }

        /// <summary>
        /// Returns the control to be displayed from plugin containing whatever information, note, 
        /// plugin should determine which of the information sections the xml data should be populated into
        /// </summary>
        /// <param name="incomingPayload">DataPayload from which to base the data on</param>
        /// <returns>Control containing data from the card in human readable format</returns>
        public override Control Data(DataPayload incomingPayload)
        {
            // no data returned
            return null;
        }

        /// <summary>
        /// Gets the desired order in the application
        /// </summary>
        /// <returns>Desired Order as an Integer</returns>
        /// <remarks>It is assumed that each module will define this uniquely.</remarks>
        public override int DesiredOrder
        {
            get { return DESIRED_ORDER; }
        }

        /// <summary>
        /// Gets the text that is to be shown beneath the check box when it is disabled
        /// </summary>
        /// <returns>string to explain the plugin functionality</returns>
        public override string DisableText
        {
            get { return DISABLE_TEXT; }
        }

        /// <summary>
        /// Gets the type of display used for the values returned by GetData function/the Data.Values field
        /// </summary>
        public override DisplayType Display
        {
            get { return DisplayType.PreserveCardData; }
        }

        /// <summary>
        /// Gets the header comma delimited for the card
        /// </summary>
        /// <param name="incomingPayload">DataPayload from which to base the header on</param>
        /// <returns>comma delimited header</returns>
        public override string GetCSVHeader(DataPayload incomingPayload)
        {
            // default to return nothing
            return null;
        }

        /// <summary>
        /// Gets the data to show in the database as comma delimited data
        /// </summary>
        /// <param name="incomingPayload">DataPayload from which to base the header on</param>
        /// <returns>comma delimited data</returns>
        /// <remarks>This should match the header returned from GetCSVHeader</remarks>
        public override string GetDataAsCSV(DataPayload incomingPayload)
        {
            // default to return nothing
            return null;
        }

        /// <summary>
        /// Gets/sets the flag that indicates whether the plugin requires an authentication session (eg user/password)
        /// </summary>
        /// <returns>bool, True if locked - requires athentication via ...</returns>
        public override bool Locked
        {
            get
            {
                // Always locked, and assignments are ignored.
                return true;
            }
            set
            {
                // can't change, ignore the set
            }
        }

        /// <summary>
        /// Called if you want to ping the server
        /// </summary>
        /// <returns>flag that indicates server responded</returns>
        public override bool Ping()
        {
            // create random number
            int value = _rand.Next();

            // The server must echo the random value back. Any other reply counts as no response.
            return _sync != null && _sync.Ping(value) == value;
        }

        /// <summary>
        /// Processes a Command List something has a card set
        /// </summary>
        /// <param name="incomingPayload">DataPayload from which to base the commands on</param>
        /// <param name="readerID">ID of the reader</param>
        /// <returns>DataPayload</returns>
        public override DataPayload ProcessCommandList(DataPayload incomingPayload, Guid readerID)
        {
            Tracing.Tracing.Trace(TraceLevel.Info, "Enter ({0}, {1})", incomingPayload.CommandList.Length, readerID);
            try
            {
                if (_sync != null)
                {
                    // transaction id
                    Guid? tranID = incomingPayload.TransactionID;

                    // dump out pre processed commands
                    incomingPayload.CommandList = PreProcessCommands(_sync.ProcessResponse(incomingPayload.CommandList, this.StationID, readerID), ref tranID);

                    // put back
                    if (tranID.HasValue)
                        incomingPayload.TransactionID = tranID.Value;

                    incomingPayload.StageAt++;

                    // return passed data
                    return incomingPayload;
                }

                // return nothing
                return null;
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Info, "Leave");
            }
        }

        /// <summary>
        /// Processes a Swipe Command List, something has a card
        /// </summary>
        /// <param name="incomingPayload">DataPayload from which to base the commands on</param>
        /// <param name="readerID">ID of the reader</param>
        /// <returns>DataPayload</returns>
        /// <remarks>this is to support the Crew/Rider Swipes within the client</remarks>
        public override DataPayload ProcessSwipeCommandList(DataPayload incomingPayload, Guid readerID)
        {
            incomingPayload.CommandList = new SmartcardCommand[0] { };

            return incomingPayload;
        }

        /// <summary>
        /// Returns a list of registered ATRs assigned to the client plugin, preferably in Hex Binary format
        /// </summary>
        public override byte[][] RegisteredATRs
        {
            get
            {
                Tracing.Tracing.Trace(TraceLevel.Info, "Get Enter");
                try
                {
                    // we are connected, let's make sure we are good
                    if (Connected && _sync != null)
                    {
                        // Returns a copy of the RegisteredATR values, one per loaded ATR.
                        byte[][] data = new byte[_atrs.Count][];

                        for (int i = 0; i < _atrs.Count; i++)
                            data[i] = _atrs[i].RegisteredATR;

                        return data;
                    }
                    else
                    {
                        Tracing.Tracing.Trace(TraceLevel.Verbose, "returning empty data as not connected");
                        byte[] data = new byte[0] { };
                        // When disconnected, this is an array holding one empty ATR, not an empty
                        // array.
                        return new byte[][] { data };
                    }
                }
                finally
                {
                    Tracing.Tracing.Trace(TraceLevel.Info, "Get Leave");
                }
            }
        }

        /// <summary>
        /// Gets the watermark text that is to be applied to receipts when this plugin is in use
        /// </summary>
        public override string WaterMarkText { get { return WATERMARK_TEXT; } }

        /// <summary>
        /// Writes the data to the XmlWriter object converted to Xml
        /// </summary>
        /// <param name="incomingPayload">DataPayload from which to base the xml on</param>
        /// <param name="xmlWriter">XMLWriter to write to</param>
        public override void WriteAsXML(DataPayload incomingPayload, XmlWriter xmlWriter)
        {
        }

        /// <summary>
        /// Interface Caption of the Module
        /// </summary>
        public override string Caption
        {
            get
            {
                Tracing.Tracing.Trace(TraceLevel.Info, "Get Enter");
                try
                {
                    Assembly asm = Assembly.GetExecutingAssembly();
                    AssemblyTitleAttribute titleAttr = asm.GetCustomAttributes(typeof(AssemblyTitleAttribute), false)[0] as AssemblyTitleAttribute;

                    // Falls back to the assembly name when the title attribute is not an
                    // AssemblyTitleAttribute.
                    if (titleAttr != null)
                        return titleAttr.Title;
                    else
                        return asm.GetName().Name;
                }
                finally
                {
                    Tracing.Tracing.Trace(TraceLevel.Info, "Get Leave");
                }
            }
        }

        /// <summary>
        /// Gets the information control for the plugin to denote version number and other related items
        /// eg Plugin.Information.  This would include version number and other relevant items.
        /// </summary>
        public override Control Information
        {
            get
            {
                FlowLayoutPanel panel = new FlowLayoutPanel();

                panel.Dock = DockStyle.Fill;
                panel.FlowDirection = FlowDirection.TopDown;

                panel.Controls.Add(SharedHelpers.NewLabel(this.Caption + " v" + this.Version.ToString(4)));
                panel.Controls.Add(SharedHelpers.NewLabel("Enabled: " + Enabled.ToString()));
                panel.Controls.Add(SharedHelpers.NewLabel("URL: " + ConnectedUrl));
                panel.Controls.Add(SharedHelpers.NewLabel("Connected: " + Connected.ToString()));
                panel.Controls.Add(SharedHelpers.NewLabel("Status: " + Status.ToString()));
                // Shows when discovery last started, not when it finished.
                panel.Controls.Add(SharedHelpers.NewLabel("Last Check: " + _lastProxyCheck.ToString("HH:mm")));

                if (Connected)
                {
                    panel.Controls.Add(SharedHelpers.NewLabel("Server Time: " + _sync.GetServerTime().ToString("dd-MMM-yyyy @ hh:mm:ss")));
                    panel.Controls.Add(SharedHelpers.NewLabel("Proxy Server: " + _sync.ProxyDescription));
                }

                // Shows DateTime.MinValue until the first heartbeat succeeds.
                panel.Controls.Add(SharedHelpers.NewLabel("Last Heartbeat: " + _lastHeartbeat.ToString("dd-MMM-yyyy @ hh:mm:ss")));
                panel.Controls.Add(SharedHelpers.NewLabel("Registered ATRS:"));

                foreach (var atr in _atrs)
                    panel.Controls.Add(SharedHelpers.NewLabel(SharedHelpers.ByteArrayToHexString(atr.ShortATR) + " [" + SharedHelpers.ByteArrayToString(atr.ShortATR) + "]"));

                if (_sync != null)
                {
                    if (_sync.CardReaders != null)
                    {
                        panel.Controls.Add(SharedHelpers.NewLabel("Readers:"));

                        foreach (var cr in _sync.CardReaders)
                            panel.Controls.Add(SharedHelpers.NewLabel(cr.Description + " [" + cr.ReaderID.ToString() + "]"));
                    }
                }

                return panel;
            }
        }

        /// <summary>
        /// Gets the Version of the Module, format ##.##.##.####
        /// Software.Field.Minor.BugFix
        /// </summary>
        /// <returns>Version format ##.##.##.####</returns>
        public override Version Version
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        /// <summary>
        /// Tells the plugin where the readers are on this system
        /// </summary>
        /// <param name="readerIDs">array of readers</param>
        /// <param name="readerNames">array of reader names</param>
        public override void SetReaders(Guid[] readerIDs, string[] readerNames)
        {
            // update server that we are here
            if (_sync != null)
            {
                // register readers
                _sync.RegisterReaders(readerIDs, readerNames);

                // This heartbeat includes the main application version in the description, unlike
                // the periodic one in CheckerThreadRunner.
                // An unknown version (no main application found) adds nothing.
                HeartbeatInfo data = _sync.DoHeartbeat(SERVICE_DESCRIPTION + Convert.ToString(MainAppVersion), this.StationID, UserData);

                // A null heartbeat reply marks the plugin disconnected without changing Status, so
                // Connected turns false while the status can still read Connected.
                _connected = (data != null);
                _heartbeatInfo = data;
            }
        }

        /// <summary>
        /// Gets the readers as registered in the system
        /// </summary>
        public override Guid[] ReaderIDs
        {
            get
            {
                List<Guid> registerReaderIDs = new List<Guid>();

                // build lists of readers; none while there is no connection
                if (_sync != null)
                    foreach (var reader in _sync.CardReaders)
                    {
                        registerReaderIDs.Add(reader.ReaderID);
                    }

                return registerReaderIDs.ToArray();
            }
        }

        /// <summary>
        /// Gets the reader names as registered in the system
        /// </summary>
        public override string[] ReaderNames
        {
            get
            {
                List<string> registerReaderNames = new List<string>();

                // build lists of readers; none while there is no connection
                if (_sync != null)
                    foreach (var reader in _sync.CardReaders)
                    {
                        registerReaderNames.Add(reader.Description);
                    }

                return registerReaderNames.ToArray();
            }
        }

        /// <summary>
        /// Gets the mode this machine is processing in
        /// </summary>
        public override string Mode
        {
            get
            {
                return _sync == null ? string.Empty : _sync.Mode;
            }

            set
            {
                if (_sync != null)
                    _sync.Mode = value;

                // The mode is kept locally as well, so it can be reapplied when discovery replaces
                // _sync.
                _mode = value;
            }
        }

        /// <summary>
        /// Updates the settings in the configuration data
        /// </summary>
        public override void UpdateSettings()
        {
            // registry settings
            RegistryKey userRoot = Registry.CurrentUser;

            // read actual settings
            RegistryKey keyRead = userRoot.OpenSubKey(REG_SETTING_KEY, false);

            if (keyRead != null)
            {
                try
                {
                    // A non-string value throws InvalidCastException and is ignored. A missing
                    // value sets Mode to null.
                    string mode = (string)keyRead.GetValue("Mode");
                    this.Mode = mode;
                }
                catch (InvalidCastException) { }

                // ok to close now
                keyRead.Close();
            }
        }

        /// <summary>
        /// Gets the raw sync object after constructor, used in situations like transactions to get data
        /// </summary>
        public override JsonSyncWrapper RawSync
        {
            get
            {
                return _sync;
            }
        }

        /// <summary>
        /// Gets the sync service URL without the service api path
        /// </summary>
        /// <returns>sync service URL</returns>
        public override string GetSyncServiceURL()
        {
            // Strips the API path segment from the root. For example, "root/serviceApi/" becomes
            // "root/".
            return _url.Replace("serviceApi/", "");
        }

        #endregion Public Interface
    }
}
