/*
 * Holds the settings for an online smart card client and wraps the JSON web service so that every
 * remote call first checks the link. Config reads its values from the application configuration.
 * Heartbeat and reconnect intervals are stored as text and decoded on read. LockingWebService
 * extends JsonSyncWrapper, and each of its five service calls follows the same path: Ping, then
 * the base call, then the plugin Status is set to Online or Offline, and a fallback value is
 * returned when the call is skipped or fails. The Plugin must be assigned before these calls,
 * since Ping reads it. ATR keeps an answer-to-reset byte array and cuts a shorter part out of it.
 */
using System;
using System.Text;

using System.Configuration;

using System.Windows.Forms;

using OBMETRO.SmartCard.Client.Plugins;
using OBMETRO.SmartCard.Client.Plugins.Json;

using System.Net;

using OBMETRO.Tracing;

using System.Security.Cryptography;


namespace OBMETRO.SmartCard.Client.Online
{
    /// <summary>
    /// Configuration section for the online client. Only UrlRoot is required; every other property
    /// falls back to the default declared in its attribute.
    /// </summary>
    public class Config : ConfigurationSection
    {
        [ConfigurationProperty("UrlRoot", IsRequired = true)]
        public string UrlRoot
        {
            get { return (string)this["UrlRoot"]; }
            set { this["UrlRoot"] = value; }
        }

        /// <summary>
        /// Defaults to true when the attribute is absent.
        /// </summary>
        [ConfigurationProperty("Locked", IsRequired = false, DefaultValue = true)]
        public bool Locked
        {
            get { return (bool)this["Locked"]; }
            set { this["Locked"] = value; }
        }

        [ConfigurationProperty("HeartbeatInterval", DefaultValue = "5m", IsRequired = false)]
        public String HeartbeatInterval
        {
            get { return (String)this["HeartbeatInterval"]; }
            set { this["HeartbeatInterval"] = value; }
        }

        /// <summary>
        /// Decodes the HeartbeatInterval text (default "5m") through SharedHelpers.DecodeInterval
        /// on every read, so an edited value takes effect on the next read. The unit of the
        /// returned number is set by that helper.
        /// </summary>
        public long HeartbeatIntervalTime
        {
            get { return SharedHelpers.DecodeInterval(HeartbeatInterval); }
        }

        [ConfigurationProperty("HeartbeatDisabled", IsRequired = false, DefaultValue = false)]
        public bool HeartbeatDisabled
        {
            get { return (bool)this["HeartbeatDisabled"]; }
            set { this["HeartbeatDisabled"] = value; }
        }

        [ConfigurationProperty("ReconnectInterval", DefaultValue = "15s", IsRequired = false)]
        public String ReconnectInterval
        {
            get { return (String)this["ReconnectInterval"]; }
            set { this["ReconnectInterval"] = value; }
        }

        /// <summary>
        /// Same decoding as HeartbeatIntervalTime, applied to ReconnectInterval (default "15s").
        /// </summary>
        public long ReconnectIntervalTime
        {
            get { return SharedHelpers.DecodeInterval(ReconnectInterval); }
        }

        [ConfigurationProperty("ProxyAddresses", IsRequired = false, DefaultValue = "")]
        public String ProxyAddresses
        {
            get { return (String)this["ProxyAddresses"]; }
            set { this["ProxyAddresses"] = value; }
        }

        /// <summary>
        /// The three proxy flags are separate settings. By default UseSystemProxy and UseNoProxy
        /// are both true and UseRegistryProxy is false.
        /// </summary>
        [ConfigurationProperty("UseSystemProxy", IsRequired = false, DefaultValue = true)]
        public bool UseSystemProxy
        {
            get { return (bool)this["UseSystemProxy"]; }
            set { this["UseSystemProxy"] = value; }
        }

        [ConfigurationProperty("UseRegistryProxy", IsRequired = false, DefaultValue = false)]
        public bool UseRegistryProxy
        {
            get { return (bool)this["UseRegistryProxy"]; }
            set { this["UseRegistryProxy"] = value; }
        }

        [ConfigurationProperty("UseNoProxy", IsRequired = false, DefaultValue = true)]
        public bool UseNoProxy
        {
            get { return (bool)this["UseNoProxy"]; }
            set { this["UseNoProxy"] = value; }
        }

        /// <summary>
        /// An int with a default of 500. The unit is not given here.
        /// </summary>
        [ConfigurationProperty("StartTimeout", DefaultValue = 500, IsRequired = false)]
        public int StartTimeout
        {
            get { return (int)this["StartTimeout"]; }
            set { this["StartTimeout"] = value; }
        }
    }

    /// <summary>
    /// Web service wrapper whose address can be frozen with Lock. Each public service call runs
    /// Ping first, reports the result through the plugin's Status, and never lets an exception from
    /// the base call reach the caller.
    /// </summary>
    class LockingWebService : JsonSyncWrapper
    {
        /// <summary>
        /// _setUrl is the address actually applied to the base service. _desiredUrl is the last
        /// address requested. The two differ only while locked, or when the request was null or
        /// empty.
        /// </summary>
        private String _setUrl = null;
        private String _desiredUrl = null;
        private bool _locked = false;
        /// <summary>
        /// The seed is the tick count truncated to int. It supplies the random number sent with
        /// each ping.
        /// </summary>
        private Random _rand = new Random((int)DateTime.UtcNow.Ticks);
        private OnlinePlugin _plugin = null;
        private bool _proxyLocked = false;
        private int _maxRetries = 1;

        public LockingWebService()
        {
            Tracing.Tracing.Trace(TraceLevel.Method, "Constructor");
            this.Timeout = 20000; // set at 20 seconds by default
            Tracing.Tracing.Trace(TraceLevel.Method, "Locking Web Service timeout [{0}]ms", Timeout);
        }

        public String Url
        {
            // Returns the applied address, not the requested one. While locked, the getter keeps
            // reporting the address in force before the lock.
            get
            {
                Tracing.Tracing.Trace(TraceLevel.Method, "Get [{0}]", _setUrl);
                return _setUrl;
            }
            // The request is always recorded, but it is applied only when unlocked and non-empty.
            // For example, Url A is applied, then Lock is called and Url is set to B: the getter
            // still returns A until Unlock applies B.
            set
            {
                Tracing.Tracing.Trace(TraceLevel.Method, "Set [{0}]", value);
                _desiredUrl = value;

                if (!_locked && !String.IsNullOrEmpty(_desiredUrl))
                {
                    _setUrl = _desiredUrl;
                    base.Url = _setUrl;
                }
            }
        }
        public OnlinePlugin Plugin
        {
            get
            {
                Tracing.Tracing.Trace(TraceLevel.Method, "Get [{0}]", _plugin == null ? "null" : _plugin.Caption);
                return _plugin;
            }
            set
            {
                Tracing.Tracing.Trace(TraceLevel.Method, "Set ({0})", value == null ? "null" : value.Caption);
                _plugin = value;
            }
        }

        /// <summary>
        /// Kept only to reject callers; it throws on every call, so use the parameterless Ping.
        /// </summary>
        public int Ping(int randomNumber)
        {
            Tracing.Tracing.Trace(TraceLevel.Method, "Ping(<num>) superceeded");
            throw new NotImplementedException("Please use the signature bool Ping()");
        }

        /// <summary>
        /// Link check made before every service call. It returns false when the proxy is locked or
        /// the ping fails, and sets the plugin status to Online or Offline as a side effect.
        /// </summary>
        public bool Ping()
        {
            Tracing.Tracing.Trace(TraceLevel.Method, "Enter");
            try
            {
                if (_proxyLocked)
                {
                    Tracing.Tracing.Trace(TraceLevel.Debug, "False as Proxy Locked");
                    return false;
                }

                try
                {
                    // If no plugin is set, this read throws inside the inner try. That exception
                    // is neither WebException nor TimeoutException, so Ping returns false and
                    // leaves Status untouched.
                    if (_plugin.Enabled)
                    {
                        // The reply value is discarded; any reply without an exception counts as
                        // success.
                        int x = base.Ping(_rand.Next());
                        if (_plugin != null && _plugin.Enabled)
                            _plugin.Status = OnlineStatus.Online;
                    }
                    // A disabled plugin sends no request and makes no service call.
                    return _plugin.Enabled;
                }
                catch (Exception ex)
                {
                    // Only network and timeout failures mark the plugin Offline. Any other
                    // exception makes Ping return false without changing Status.
                    if (ex is WebException || ex is TimeoutException)
                    {
                        Tracing.Tracing.Trace("Going offline with error [{1}][{0}] in PING!!!###~~~", new object[] { ex.Message, ex.ToString() });
                        if (_plugin != null) _plugin.Status = OnlineStatus.Offline;
                    }

                    return false;
                }
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Method, "Leave");
            }                
        }

        /// <summary>
        /// Makes the same checks as Ping but never changes the plugin Status, and it returns false
        /// on any exception. It can therefore probe the link without affecting what the plugin
        /// shows.
        /// </summary>
        public bool PingSpecial()
        {
            Tracing.Tracing.Trace(TraceLevel.Method, "Enter");
            try
            {
                if (_proxyLocked)
                {
                    Tracing.Tracing.Trace(TraceLevel.Debug, "False as Proxy Locked");
                    return false;
                }

                try
                {
                    if (_plugin.Enabled)
                    {
                        int x = base.Ping(_rand.Next());
                        return true;
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    Tracing.Tracing.Trace("Error [{1}][{0}] in PINGSPECIAL!!!###~~~", new object[] { ex.Message, ex.ToString() });
                    return false;
                }
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Method, "Leave");
            }
        }

        /// <summary>
        /// Setting Locked to false directly does not apply a held-back address; only Unlock does
        /// that.
        /// </summary>
        public bool Locked
        {
            get
            {
                Tracing.Tracing.Trace(TraceLevel.Method, "Get [{0}]", _locked);
                return _locked;
            }
            set
            {
                Tracing.Tracing.Trace(TraceLevel.Method, "Set [{0}]", value);
                _locked = value;
            }
        }

        /// <summary>
        /// After this, Url assignments are recorded but not applied until Unlock.
        /// </summary>
        public void Lock()
        {
            Tracing.Tracing.Trace(TraceLevel.Method, "Enter");
            try
            {
                Locked = true;
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Method, "Leave");
            }
        }
        public void Unlock()
        {
            Tracing.Tracing.Trace(TraceLevel.Method, "Enter");
            try
            {
                Locked = false;
                // Unlock re-applies the last requested address, which was held back while locked,
                // as the Url setter does; with no address requested there is none to apply.
                if (!String.IsNullOrEmpty(_desiredUrl) && !_desiredUrl.Equals(base.Url))
                    base.Url = _setUrl = _desiredUrl;
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Method, "Leave");
            }
        }

        /// <summary>
        /// When Ping fails, this returns an empty array, and the Status is whatever Ping set. When
        /// Ping succeeds, the plugin is known to be non-null, because Ping read its Enabled flag.
        /// </summary>
        public SmartcardCommand[] CardInserted(byte[] cardSerial, byte[] cardATR, Guid stationID, Guid readerID)
        {
            Tracing.Tracing.Trace(TraceLevel.Method, "Enter ({0}, {1}, {2}, {3})", SharedHelpers.ByteArrayToHexString(cardSerial), SharedHelpers.ByteArrayToHexString(cardATR), stationID, readerID);
            
            SmartcardCommand[] retCommand = new SmartcardCommand[0];
            try
            {
                if (this.Ping())
                {
                    // Stays 0 unless the base call returns. Any exception leaves it at 0, and the
                    // plugin is then marked Offline below.
                    int Pass = 0;
                    try
                    {
                        retCommand = base.CardInserted(
                            cardSerial,
                            cardATR,
                            stationID,
                            readerID);
                        _plugin.Status = OnlineStatus.Online;
                        // A null reply becomes an empty array, so callers and TraceCommands can
                        // always iterate the result.
                        if (retCommand == null) retCommand = new SmartcardCommand[0];
                        Pass = -1;
                    }
                    catch (WebException wex)
                    {
                        // Only web exceptions recognised as proxy failures are passed to
                        // DoProxyGather. Either way, the call still ends Offline.
                        if (SharedHelpers.IsProxyException(wex))
                            DoProxyGather();
                    }
                    catch (Exception oex)
                    {
                        Tracing.Tracing.Trace(TraceLevel.Error, "Error [{3}]: msg[{0}], src[{1}], st[{2}]", oex.Message, oex.Source, oex.StackTrace, oex.ToString());
                    }

                    if (Pass == 0)
                        _plugin.Status = OnlineStatus.Offline;
                }
                // Runs on every return path, including the skipped call, so the trace shows an
                // empty block when nothing was returned.
                TraceCommands("COMMANDS_OUT", "CardInserted", retCommand);
                return retCommand;
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Method, "Leave");
            }
        }        

        public SmartcardCommand[] ProcessCommandListResponse(SmartcardCommand[] commandList, Guid stationID, Guid readerID)
        {
            // commandList.Length is read before the try, so a null list throws straight to the
            // caller.
            Tracing.Tracing.Trace(TraceLevel.Method, "Enter ({0}, {1}, {2})", commandList.Length, stationID, readerID);

            TraceCommands("COMMANDS_IN", "ProcessCommandListResponse", commandList);

            SmartcardCommand[] retCommand = new SmartcardCommand[0];
            try
            {
                if (this.Ping())
                {
                    int Pass = 0;
                    try
                    {
                        // As in CardInserted, a null reply becomes an empty array.
                        retCommand = base.ProcessResponse(
                            commandList,
                            stationID,
                            readerID);
                        _plugin.Status = OnlineStatus.Online;
                        if (retCommand == null) retCommand = new SmartcardCommand[0];
                        Pass = -1;
                    }
                    catch (WebException wex)
                    {
                        if (SharedHelpers.IsProxyException(wex))
                            DoProxyGather();
                    }
                    catch (Exception oex)
                    {
                        Tracing.Tracing.Trace(TraceLevel.Error, "Error [{3}]: msg[{0}], src[{1}], st[{2}]", oex.Message, oex.Source, oex.StackTrace, oex.ToString());
                    }

                    if (Pass == 0)
                        _plugin.Status = OnlineStatus.Offline;
                }
                TraceCommands("COMMANDS_OUT", "ProcessCommandListResponse", retCommand);
                return retCommand;
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Method, "Leave");
            }
        }
        
        /// <summary>
        /// Falls back to returning installedComponents unchanged when the ping fails or the call
        /// throws. A successful reply is returned as is, even if it is null.
        /// </summary>
        public ComponentVersionInfo[] CheckComponentVersions(ComponentVersionInfo[] installedComponents)
        {
            // installedComponents must be non-null, because its Length is read here.
            Tracing.Tracing.Trace(TraceLevel.Method, "Enter ({0})", installedComponents.Length);
            try
            {
                if (this.Ping())
                {
                    int Pass = 0;
                    try
                    {
                        ComponentVersionInfo[] retval = base.CheckComponentVersions(installedComponents);
                        _plugin.Status = OnlineStatus.Online;
                        Pass = -1;
                        return retval;
                    }
                    catch (WebException wex)
                    {
                        if (SharedHelpers.IsProxyException(wex))
                            DoProxyGather();
                    }
                    catch (Exception oex)
                    {
                        Tracing.Tracing.Trace(TraceLevel.Error, "Error [{3}]: msg[{0}], src[{1}], st[{2}]", oex.Message, oex.Source, oex.StackTrace, oex.ToString());
                    }

                    if (Pass == 0)
                        _plugin.Status = OnlineStatus.Offline;
                }
                return installedComponents;
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Method, "Leave");
            }
        }

        /// <summary>
        /// Returns null both when Ping fails and when the base call throws, so callers cannot tell
        /// these cases apart from the result.
        /// </summary>
        public Skin GetSkin(Guid skinID)
        {
            Tracing.Tracing.Trace(TraceLevel.Method, "Enter ({0})", skinID);
            try
            {
                if (this.Ping())
                {
                    int Pass = 0;
                    try
                    {
                        // The fetched skin is returned; null when the call fails.
                        Skin retval = base.GetSkin(skinID);
                        _plugin.Status = OnlineStatus.Online;
                        Pass = -1;
                        return retval;
                    }
                    catch (WebException wex)
                    {
                        if (SharedHelpers.IsProxyException(wex))
                            DoProxyGather();
                    }
                    catch (Exception oex)
                    {
                        Tracing.Tracing.Trace(TraceLevel.Error, "Error [{3}]: msg[{0}], src[{1}], st[{2}]", oex.Message, oex.Source, oex.StackTrace, oex.ToString());
                    }

                    if (Pass == 0)
                        _plugin.Status = OnlineStatus.Offline;
                }
                return null;
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Method, "Leave");
            }
        }

        /// <summary>
        /// readerIDs and readerNames are only traced, so they must be non-null but are not sent.
        /// The base call receives serviceDescription, stationID and userData, in a different order
        /// from this method's parameters. The result is null when Ping fails or the call throws.
        /// </summary>
        public HeartbeatInfo DoHeartbeat(Guid stationID, String serviceDescription, Guid[] readerIDs, String[] readerNames, String userData)
        {
            Tracing.Tracing.Trace(TraceLevel.Method, "Enter ({0}, {1}, {2}, {3}, {4})", stationID, serviceDescription, readerIDs.Length, readerNames.Length, userData);
            HeartbeatInfo retval = null;
            try
            {
                if (this.Ping())
                {
                    int Pass = 0;
                    retval = null;
                    try
                    {
                        retval = base.DoHeartbeat(
                            serviceDescription,
                            stationID,
                            userData);
                        _plugin.Status = OnlineStatus.Online;
                        Pass = -1;
                    }
                    catch (WebException wex)
                    {
                        if (SharedHelpers.IsProxyException(wex))
                            DoProxyGather();
                    }
                    catch (Exception oex)
                    {
                        Tracing.Tracing.Trace(TraceLevel.Error, "Error [{3}]: msg[{0}], src[{1}], st[{2}]", oex.Message, oex.Source, oex.StackTrace, oex.ToString());
                    }
                    
                    if (Pass == 0)
                        _plugin.Status = OnlineStatus.Offline;
                }
                return retval;
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Method, "Leave");
            }
        }

        private void DoProxyGather()
        {
            Tracing.Tracing.Trace(TraceLevel.Method, "Enter");

            try
            {
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Method, "Leave");
            }
        }

        public int MaximumRetries
        {
            get { return _maxRetries; }
            set { _maxRetries = value; }
        }

        /// <summary>
        /// Writes a "-" separator under the given trace channel, then one line per command.
        /// commands must be non-null; the callers in this class make sure of that by replacing a
        /// null reply with an empty array.
        /// </summary>
        private static void TraceCommands(String special, String function, SmartcardCommand[] commands)
        {
            Tracing.Tracing.TraceSpecial(special, "-");
            foreach (SmartcardCommand command in commands)
                Tracing.Tracing.TraceSpecial(special, "[{0}] [{1}]", function, CommandToString(command));
        }

        /// <summary>
        /// Builds a line of bracketed fields: serial number, command type, message and done flag.
        /// The APDU detail is added only for Card_Access commands with an APDU whose Class and
        /// Instruction bytes are both non-zero. A command with Class 0x00, for example, shows no
        /// APDU part.
        /// </summary>
        private static String CommandToString(SmartcardCommand command)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[" + SharedHelpers.ByteArrayToHexString(command.SerialNumber, true) + "] ");
            sb.Append("[" + command.CommandType.ToString() + "] ");
            sb.Append("[" + command.Message + "] ");
            sb.Append("[" + (command.Done ? "Done" : "NotDone") + "] ");
            if (command.GetCommandType() == CommandType.Card_Access && command.APDU != null && command.APDU.Class != 0 && command.APDU.Instruction != 0)
            {
                // The placeholder indices are not in argument order: RB uses {9}, the last
                // argument (the positive return values), yet it is printed between TX and Le.
                sb.AppendFormat("[C.{0} I.{1} P.{2} P.{3} Li.{4} TX.[{5}] RB.[{9}] Le.{6} RX.[{7}] Lr.{8}]",
                    command.APDU.Class.ToString("X2"),
                    command.APDU.Instruction.ToString("X2"),
                    command.APDU.Parameter1.ToString("X2"),
                    command.APDU.Parameter2.ToString("X2"),
                    command.APDU.LengthIn.ToString("X2"),
                    SharedHelpers.ByteArrayToHexString(command.APDU.TXData),
                    command.APDU.LengthExpected.ToString("X2"),
                    SharedHelpers.ByteArrayToHexString(command.APDU.RXData),
                    command.APDU.NumReturnBytes.ToString("X2"),
                    ByteArrayArrayToString(command.APDU.PositiveReturnValues));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Renders each inner array as hex inside its own brackets. For example, two arrays give
        /// "[..][..]", and an empty outer array gives an empty string.
        /// </summary>
        private static String ByteArrayArrayToString(Byte[][] ba)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Byte[] bytes in ba)
                sb.AppendFormat("[{0}]", SharedHelpers.ByteArrayToHexString(bytes));
            return sb.ToString();
        }
    }

    /// <summary>
    /// Keeps the supplied array by reference, so later changes to the caller's array show through
    /// RegisteredATR and ShortATR.
    /// </summary>
    class ATR
    {
        private Byte[] _register;
        public ATR(Byte[] registerATR)
        {
            _register = registerATR;
        }

        public Byte[] RegisteredATR
        {
            get { return _register; }
        }

        /// <summary>
        /// Passes start index 3 and the value of byte 2 to SharedHelpers.ByteSubArray, so byte 2
        /// decides how much of the array is taken. The array needs at least three bytes, or reading
        /// index 2 throws IndexOutOfRangeException.
        /// </summary>
        public Byte[] ShortATR
        {
            get
            {
                Byte[] sATR = SharedHelpers.ByteSubArray(_register, 3, _register[2]);
                return sATR;
            }
        }
    }

}
