/*
 * Tests one candidate network route, a URL plus a proxy choice, by building a JsonSyncWrapper,
 * giving it that proxy and asking it for card ATR data. DetermineProxy picks the system proxy, an
 * explicit address or a direct route. It records success in Connected and copies Description onto
 * the wrapper. Plugin should be set before DetermineProxy, because it is handed to the new
 * wrapper. Sync stays null until DetermineProxy has run.
 */
using Microsoft.Win32;
using System;
using System.Net;
using OBMETRO.SmartCard.Client.Plugins;
using OBMETRO.SmartCard.Client.Plugins.Json;

namespace OBMETRO.SmartCard.Client.Online
{
    internal class ProxyData
    {
        #region Class Members

        /// <summary>
        /// Written only by DetermineProxy: true when the ATR request returns at least one entry,
        /// false when it returns none or throws.
        /// </summary>
        public bool Connected;
        public string URL;
        /// <summary>
        /// Started and Finished are not set here; left at these defaults, Speed is the widest span
        /// DateTime allows.
        /// </summary>
        public DateTime Started = DateTime.MinValue;
        public DateTime Finished = DateTime.MaxValue;
        public bool UseSystemProxy;
        public bool UseRegistryProxy;

        /// <summary>
        /// Opened under HKEY_CURRENT_USER, read-only, when both UseSystemProxy and UseRegistryProxy
        /// are set.
        /// </summary>
        private readonly string INTERNET_SETTINGS_KEY = "Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings";
        private readonly string PROXY_ENABLE_NAME     = "ProxyEnable";
        private readonly string PROXY_SERVER_NAME     = "ProxyServer";
        private JsonSyncWrapper _sync = null;
        private string _address = string.Empty;
        private ClientOnlineBase _plugin = null;

        #endregion

        #region CTOR

        /// <summary>
        /// An empty or null proxyAddress with UseSystemProxy left false sends DetermineProxy down
        /// the direct, unproxied branch.
        /// </summary>
        public ProxyData(string url, string proxyAddress)
        {
            URL = url;
            ProxyAddress = proxyAddress;
            Connected = false;
        }

        /// <summary>
        /// ProxyAddress is "System" here only so Description does not report unproxied; passing
        /// false leaves no address, so the route is direct.
        /// </summary>
        public ProxyData(string url, bool useSystemProxy)
        {
            URL = url;
            ProxyAddress = useSystemProxy ? "System" : string.Empty;
            UseSystemProxy = useSystemProxy;
            Connected = false;
        }

        #endregion

        #region Properties

        public ClientOnlineBase Plugin
        {
            get { return _plugin; }
            set { _plugin = value; }
        }

        public JsonSyncWrapper Sync
        {
            get { return _sync; }
        }
        
        public string ProxyAddress
        {
            get { return _address; }
            set { _address = value; }
        }
        
        public string Description
        {
            get 
            {
                // The empty check comes first, so a route with no address reads "unproxied" even
                // when the system flags are set. For example, a registry ProxyServer value that is
                // missing leaves the address null, so Description is "unproxied".
                if (string.IsNullOrEmpty(_address))
                    return "unproxied";
                else if (UseSystemProxy && UseRegistryProxy)
                    return "System Proxy From Registry";
                else if (UseSystemProxy && !UseRegistryProxy)
                    return "System Proxy";
                else
                    return _address;
            }
        }

        /// <summary>
        /// Elapsed time between the two stamps; Finished minus Started, so a later Finished gives a
        /// positive span.
        /// </summary>
        public TimeSpan Speed
        {
            get { return (Finished - Started); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Replaces any earlier wrapper on every call, so Sync always reflects the latest attempt.
        /// Each branch ends by fetching ATR data as the connectivity test.
        /// </summary>
        public void DetermineProxy()
        {
            _sync = new JsonSyncWrapper();
            _sync.Url = URL;
            _sync.Plugin = Plugin;
            (Plugin as OnlinePlugin)?.HandOnProxyRequest(_sync);

            if (UseSystemProxy)
            {
                try
                {
                    if (UseRegistryProxy)
                    {
                        try
                        {
                            // On any exception in this block the route falls back to the default
                            // system proxy. Only the Info-level trace records the failure.
                            RegistryKey currentUser = Registry.CurrentUser;
                            using (RegistryKey internetSettings = currentUser.OpenSubKey(INTERNET_SETTINGS_KEY, false))
                            if (internetSettings != null)
                            {
                                bool proxyEnabled = SharedHelpers.RegReadBool(internetSettings, PROXY_ENABLE_NAME, false);
                                // When enabled, the ProxyServer value replaces ProxyAddress and
                                // builds an explicit WebProxy. Description then reads "System
                                // Proxy From Registry".
                                if (proxyEnabled)
                                {
                                    ProxyAddress         = (string)internetSettings.GetValue(PROXY_SERVER_NAME);
                                    _sync.Proxy          = new System.Net.WebProxy(ProxyAddress);
                                }
                                else
                                {
                                    // Clearing the flag makes Description report "System Proxy",
                                    // matching the proxy actually used.
                                    UseRegistryProxy     = false;
                                    _sync.Proxy          = WebRequest.GetSystemWebProxy();
                                }
                                internetSettings.Close();
                            }
                            currentUser.Close();
                        }
                        catch (Exception ex)
                        {
                            Tracing.Tracing.Trace(Tracing.TraceLevel.Info, "Error reading Registry Proxy: msg [{0}]\r\nsrc [{1}]\r\nst  [{2}]",
                                                            ex.Message,
                                                            ex.Source,
                                                            ex.StackTrace);
                            // falls back to the system proxy, as when the registry has it off
                            UseRegistryProxy     = false;
                            _sync.Proxy          = WebRequest.GetSystemWebProxy();
                        }
                    }
                    else
                    {
                        _sync.Proxy              = WebRequest.GetSystemWebProxy();
                    }
                    // This runs only after _sync.Proxy has been set, whichever way it was chosen
                    // above.
                    _sync.DetermineProxy();
                    byte[][] data = _sync.GetCardATRData();
                    // An empty result counts as a failure, the same as an exception.
                    Connected = data.Length > 0;
                }
                catch (Exception ex)
                {
                    Tracing.Tracing.TraceSpecial("PROXY", "SystemProxy Error: msg {0}\r\nsrc {1}\r\nst  {2}",
                                                    ex.Message,
                                                    ex.Source,
                                                    ex.StackTrace);
                    Connected = false;
                }
            }
            else if (!string.IsNullOrEmpty(ProxyAddress))
            {
                try
                {
                    // The explicit address goes to the wrapper as a string, and the wrapper builds
                    // its own proxy in DetermineProxy.
                    _sync.ProxyAddress = ProxyAddress;
                    _sync.DetermineProxy();
                    byte[][] data = _sync.GetCardATRData();
                    Connected = data.Length > 0;
                }
                catch (Exception ex)
                {
                    Tracing.Tracing.TraceSpecial("PROXY", "Proxy {3} Error: msg {0}\r\nsrc {1}\r\nst  {2}",
                                                    ex.Message,
                                                    ex.Source,
                                                    ex.StackTrace,
                                                    ProxyAddress);
                    Connected = false;
                }
            }
            else
            {
                try
                {
                    // The direct route clears the wrapper's address and skips its DetermineProxy
                    // call, going straight to the ATR request.
                    _sync.ProxyAddress = null;
                    byte[][] data = _sync.GetCardATRData();
                    Connected = data.Length > 0;
                }
                catch (Exception ex)
                {
                    Tracing.Tracing.TraceSpecial("PROXY", "Null Proxy Error: msg {0}\r\nsrc {1}\r\nst  {2}",
                                                    ex.Message,
                                                    ex.Source,
                                                    ex.StackTrace);
                    Connected = false;
                }
            }

            // Copied after the branches, so any registry address or flag change made above is
            // reflected.
            _sync.ProxyDescription = Description;
        }
        #endregion
    }
}
