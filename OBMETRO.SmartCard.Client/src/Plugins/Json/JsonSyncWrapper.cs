/*
 * Talks to a smart-card server over JSON: each public call fills a parameter object, serializes it
 * with Newtonsoft.Json, POSTs it through GetResponse to Url plus a fixed path, and deserializes
 * the reply body. An empty or missing body falls back to a default result, which is false, null,
 * an empty array or DateTime.MinValue depending on the call. Proxy support is built in steps:
 * setting ProxyAddress creates a WebProxy with no credentials, then DetermineProxy probes the
 * server through it with a throwaway instance's ProxyPing. It tries no credentials, the Windows
 * logon credentials, credentials from the ProxyRequest event, credentials stored for the current
 * user in the registry, and finally a ProxyForm dialog. Whatever _proxy ends up holding is used by
 * every later GetResponse. The reader dictionary and _lastMode are shared state stamped onto card
 * and heartbeat requests.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using OBMETRO.SmartCard.Client.Plugins;
using OBMETRO.Tracing;
using Microsoft.Win32;

namespace OBMETRO.SmartCard.Client.Plugins.Json
{
    /// <summary>
    /// One instance holds one server root, one proxy setup and one set of registered readers. A
    /// failed call marks the attached Plugin Offline and clears IsConnected, and a successful call
    /// sets IsConnected again. Nothing in this class puts the plugin back online.
    /// </summary>
    public class JsonSyncWrapper
    {
        #region Constants

        private readonly string INTERNET_SETTINGS_KEY = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
        private readonly string PROXY_ENABLE_NAME = "ProxyEnable";
        private readonly string PROXY_SERVER_NAME = "ProxyServer";
        private readonly string PROXY_SETTINGS_KEY = @"Software\Northwind Labs\SmartcardClient\Proxy";
        private readonly string PROXY_SETTINGS_NAME = "ProxySettings";

        #endregion Constants

        #region Member Variables

        /// <summary>
        /// Set at the very start of DetermineProxy, before any probing, so IsProxied counts a check
        /// as done even when that check returned early or threw.
        /// </summary>
        private bool _proxyChecked = false;
        /// <summary>
        /// Records which discovery step got a ping through the proxy, or Failed when every step was
        /// rejected.
        /// </summary>
        private ProxyType _proxyType = ProxyType.None;
        /// <summary>
        /// Assigned to every request's Proxy in GetResponse. A null HttpWebRequest.Proxy means
        /// requests go out directly, not through the system default proxy.
        /// </summary>
        private IWebProxy _proxy = null;
        private string _proxyServer = string.Empty;
        /// <summary>
        /// Last credentials DetermineProxy built or loaded. With no ProxyRequest subscriber, a
        /// value left from an earlier run is retried before the registry is read.
        /// </summary>
        private NetworkCredential _proxyCredentials = null;
        /// <summary>
        /// Starts as "null" and each successful discovery step appends a word to it. Only the
        /// no-proxy branch resets it, so repeated DetermineProxy runs keep appending. It is traced
        /// on every call.
        /// </summary>
        private string _proxyDetail = "null";
        private string _proxyDesc = "none";

        private ClientOnlineBase _plugin = null;
        /// <summary>
        /// Keyed by ReaderID. Registration takes a lock on the dictionary, but FindReader,
        /// CardReaders and DoHeartbeat read it without the lock.
        /// </summary>
        private Dictionary<Guid, CardReader> _readers = new Dictionary<Guid, CardReader>();
        private string _urlRoot = string.Empty;
        private bool _isConnected = false;
        /// <summary>
        /// Sent as Mode with CardInserted and ProcessResponse. StartCardPersonalise ignores it and
        /// sends its own fixed mode.
        /// </summary>
        private string _lastMode = string.Empty;
        /// <summary>
        /// Only ever set to the missing-root message or cleared. Transport failures in GetResponse
        /// leave it empty, so callers must check the null result or IsConnected.
        /// </summary>
        private string _lastError = string.Empty;

        #endregion Member Variables

        #region Construction

        public JsonSyncWrapper()
        {
        }

        #endregion Construction

        #region Properties

        public string LastError
        {
            get { return _lastError; }
        }

        public ClientOnlineBase Plugin
        {
            get { return _plugin; }
            set { _plugin = value; }
        }

        public long Timeout { get; set; }

        #region Proxyinfo

        public bool IsProxied
        {
            // True only after DetermineProxy has run and the address is non-empty. DetermineProxy
            // clears the address when _proxy is null, so a Proxy set to null reads as not proxied.
            get { return _proxyChecked && !string.IsNullOrEmpty(ProxyAddress); }
        }

        public IWebProxy Proxy
        {
            get { return _proxy; }
            set { _proxy = value; }
        }

        public string ProxyDescription
        {
            get { return _proxyDesc; }
            set { _proxyDesc = value; }
        }

        public string ProxyAddress
        {
            get { return _proxyServer; }
            // Each set replaces _proxy with a fresh WebProxy that has no credentials, so
            // DetermineProxy has to run again afterwards. An empty value sets _proxy to null and
            // requests go out directly.
            set
            {
                _proxyServer = value;
                if (string.IsNullOrEmpty(_proxyServer))
                {
                    _proxy = null;
                }
                else
                {
                    _proxy = new WebProxy(_proxyServer);
                }
            }
        }

        #endregion Proxyinfo

        #endregion Properties

        #region ProxyWork

        /// <summary>
        /// Each step assigns credentials to the shared _proxy and pings through it. A return from
        /// ProxyPing counts as success and ends discovery. A WebException that
        /// SharedHelpers.IsProxyException accepts moves on to the next step, and any other
        /// WebException propagates out with _proxyType unchanged. Only a WebException is seen as
        /// failure: any other exception inside the request is swallowed by GetProxiedResponse,
        /// ProxyPing returns 0, and that step is taken as successful.
        /// </summary>
        public void DetermineProxy()
        {
            Tracing.Tracing.Trace(TraceLevel.Verbose, "Enter");
            try
            {
                _proxyChecked = true;

                // no proxy to find credentials for
                if (_proxy == null)
                {
                    // Without a proxy the address is cleared so IsProxied reads false, and nothing
                    // is probed.
                    _proxyServer = string.Empty;
                    _proxyCredentials = null;
                    _proxyType = ProxyType.None;
                    Tracing.Tracing.Trace(TraceLevel.Info, "No Proxy");
                    _proxyDetail = "null";

                    return;
                }
                #region ProxyDiscovery

                // The probe runs on a separate instance, so its failures only change that
                // instance's _isConnected. It also has no Plugin whose status could be changed.
                JsonSyncWrapper wrapper = new JsonSyncWrapper();
                wrapper.Url = Url;
                // ProxyPing's result is only assigned on success, and success returns at once, so
                // each attempt adds its own offset to 200000. The sequence is 200001, 200010,
                // 200100, 201000 and 210000, and the final "Failed ping" trace shows 200000.
                int actualRandom = 200000;
                bool isProxyEx = false;

                // find out if the server can be reached without credentials
                try
                {
                    actualRandom = wrapper.ProxyPing(actualRandom + 1, _proxy);
                    _proxyType = ProxyType.NoAuthentication;
                    Tracing.Tracing.Trace(TraceLevel.Info, "Proxy is NoAuthentication");
                    _proxyDetail += " NoAthentication";
                    return;
                }
                catch (WebException e)
                {
                    // When the exception is not recognised as a proxy refusal, discovery stops
                    // here and the caller sees it.
                    isProxyEx = SharedHelpers.IsProxyException(e);

                    if (!isProxyEx)
                        throw e;
                }
                // try with window credentials
                _proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                try
                {
                    actualRandom = wrapper.ProxyPing(actualRandom + 10, _proxy);
                    _proxyType = ProxyType.WindowsAuthentication;
                    Tracing.Tracing.Trace(TraceLevel.Info, "Proxy is WindowsAuthentication");
                    _proxyDetail += " WindowsAuthentication";
                    return;
                }
                catch (WebException e)
                {
                    isProxyEx = SharedHelpers.IsProxyException(e);

                    if (!isProxyEx)
                        throw e;
                }

                // Copying the event to a local keeps the null check and the call on the same
                // delegate list, even if a subscriber unsubscribes in between.
                EventHandler<OnlineProxyEventArgs> eventHandler = ProxyRequest;
                if (eventHandler != null)
                {
                    // The handler runs synchronously on this thread and must fill UserName and
                    // Password. An empty Domain gives a credential without a domain.
                    OnlineProxyEventArgs ope = new OnlineProxyEventArgs();
                    eventHandler(this, ope);
                    if (string.IsNullOrEmpty(ope.Domain))
                        _proxyCredentials = new NetworkCredential(ope.UserName, ope.Password);
                    else
                        _proxyCredentials = new NetworkCredential(ope.UserName, ope.Password, ope.Domain);
                    _proxy.Credentials = _proxyCredentials;
                    try
                    {
                        actualRandom = wrapper.ProxyPing(actualRandom + 100, _proxy);
                        _proxyType = ProxyType.IntegratedAuthentication;
                        Tracing.Tracing.Trace(TraceLevel.Info, "Proxy is Event based IntgratedAuthentication");
                        _proxyDetail += " EventAuthentication";
                        return;
                    }
                    catch (WebException e)
                    {
                        isProxyEx = SharedHelpers.IsProxyException(e);

                        if (!isProxyEx)
                            throw e;
                    }
                }

                // check for stored password, also when the event's credentials failed
                if (_proxyCredentials == null || eventHandler != null)
                    _proxyCredentials = RetrieveStoredCredentials();
                // RetrieveStoredCredentials returns null when nothing is stored or reading fails,
                // and then this step is skipped.
                if (_proxyCredentials != null)
                {
                    _proxy.Credentials = _proxyCredentials;
                    try
                    {
                        actualRandom = wrapper.ProxyPing(actualRandom + 1000, _proxy);
                        _proxyType = ProxyType.IntegratedAuthentication;
                        Tracing.Tracing.Trace(TraceLevel.Info, "Proxy Retrieved IntegratedAuthentication");
                        _proxyDetail += " Stored Authentication1";
                        return;
                    }
                    catch (WebException e)
                    {
                        isProxyEx = SharedHelpers.IsProxyException(e);

                        if (!isProxyEx)
                            throw e;
                    }
                }

                // report their are proxies and that you have to authenticate
                using (ProxyForm proxyForm = new ProxyForm())
                {
                    // The dialog is the last resort and shows the server URL. Cancelling it skips
                    // straight to the Failed outcome.
                    proxyForm.tbUrl.Text = wrapper.Url;
                    if (proxyForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        if (string.IsNullOrEmpty(proxyForm.tbDomain.Text))
                            _proxyCredentials = new NetworkCredential(proxyForm.tbUserName.Text,
                                proxyForm.tbPassword.Text);
                        else
                            _proxyCredentials = new NetworkCredential(proxyForm.tbUserName.Text,
                                proxyForm.tbPassword.Text,
                                proxyForm.tbDomain.Text);
                        _proxy.Credentials = _proxyCredentials;
                        try
                        {
                            actualRandom = wrapper.ProxyPing(actualRandom + 10000, _proxy);
                            _proxyType = ProxyType.IntegratedAuthentication;
                            Tracing.Tracing.Trace(TraceLevel.Info, "Proxy is IntegratedAuthentication");
                            // Credentials are written to the registry only after they got a ping
                            // through, and only when the user ticked the persist box.
                            if (proxyForm.cbPersist.Checked)
                                StoreCredentials(proxyForm.tbUserName.Text, proxyForm.tbPassword.Text,
                                    proxyForm.tbDomain.Text);
                            _proxyDetail += " Stored Authentication2";
                            return;
                        }
                        catch (WebException e)
                        {
                            // At this last step any WebException, proxy-related or not, is only
                            // traced and falls through to Failed instead of propagating.
                            Tracing.Tracing.Trace(TraceLevel.Info, "Final fall through with wx [{0}]\r\nsrc[{1}]\r\nst[{2}]", e.Message, e.Source, e.StackTrace);
                        }
                    }
                }

                // On failure _proxy keeps the last credentials tried, and GetResponse goes on
                // using it.
                _proxyType = ProxyType.Failed;
                Tracing.Tracing.Trace(TraceLevel.Info, "Failed ping [{0}]", actualRandom);
                _proxyDetail += " Failed Proxy Authentication";
                #endregion ProxyDiscovery
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Verbose, "Leave");
            }
        }

        /// <summary>
        /// Reads the layout StoreCredentials writes: three length bytes (salt, domain, user), then
        /// the salt, domain, user and password bytes. For example, header 7,0,3 puts the salt at
        /// offsets 3 to 9, an empty domain at 10, the user at 10 to 12, and the password from
        /// offset 13. The salt is skipped.
        /// </summary>
        private NetworkCredential RetrieveStoredCredentials()
        {
            Tracing.Tracing.Trace(TraceLevel.Verbose, "Enter");
            try
            {
                NetworkCredential result = null;

                // Any exception while opening, decrypting or slicing the value is swallowed, and
                // the method returns null, the same as when nothing is stored.
                try
                {
                    RegistryKey currentUser = Registry.CurrentUser;
                    // The using has no braces; it covers the following if statement, and the key
                    // is opened read-only.
                    using (RegistryKey settingsKey = currentUser.OpenSubKey(PROXY_SETTINGS_KEY, false))
                    if (settingsKey != null)
                    {
                        string hexString = (string)settingsKey.GetValue(PROXY_SETTINGS_NAME, null);
                        if (!string.IsNullOrEmpty(hexString))
                        {
                            // The hex string is turned back into bytes and decrypted when possible
                            // before the header bytes are read.
                            byte[] bytes = UnprotectStoredBytes(SharedHelpers.HexStringToByteArray(hexString));

                            byte saltLength = bytes[0];
                            byte domainLength = bytes[1];
                            byte userLength = bytes[2];

                            byte[] saltArray = SharedHelpers.ByteSubArray(bytes, 3, saltLength);
                            byte[] domainArray = SharedHelpers.ByteSubArray(bytes, 3 + saltLength, domainLength);
                            byte[] userArray = SharedHelpers.ByteSubArray(bytes, 3 + saltLength + domainLength, userLength);
                            // The password has no length byte of its own; it is whatever follows
                            // the user name.
                            byte[] passwordArray = SharedHelpers.ByteSubArray(bytes, 3 + saltLength + domainLength + userLength);

                            System.Text.Encoding theEncoding = new System.Text.ASCIIEncoding();
                            // Decoded as ASCII to match StoreCredentials. An empty domain gives a
                            // credential without a domain, as in the other credential steps.
                            if (string.IsNullOrEmpty(theEncoding.GetString(domainArray)))
                                result = new NetworkCredential(theEncoding.GetString(userArray), theEncoding.GetString(passwordArray));
                            else
                                result = new NetworkCredential(theEncoding.GetString(userArray), theEncoding.GetString(passwordArray), theEncoding.GetString(domainArray));
                        }

                        settingsKey.Close();
                    }
                    currentUser.Close();
                }
                catch
                {
                }

                return result;
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Verbose, "Leave");
            }

        }

        /// <summary>
        /// Data protected with DataProtectionScope.CurrentUser only decrypts for the same Windows
        /// user. A CryptographicException returns the input unchanged, so values stored as plain,
        /// unprotected bytes still parse with the same layout.
        /// </summary>
        private static byte[] UnprotectStoredBytes(byte[] bytes)
        {
            try
            {
                return ProtectedData.Unprotect(bytes, null, DataProtectionScope.CurrentUser);
            }
            catch (CryptographicException)
            {
                // value written in the earlier unprotected layout
                return bytes;
            }
        }

        /// <summary>
        /// Each length is cast to byte, which keeps only the low 8 bits. Domain, user name and salt
        /// must each stay under 256 bytes, otherwise a length of 300 is recorded as 44 and
        /// RetrieveStoredCredentials slices at the wrong offsets.
        /// </summary>
        private void StoreCredentials(string userName, string password, string domainName)
        {
            Tracing.Tracing.Trace(TraceLevel.Verbose, "Enter");
            try
            {
                // ASCIIEncoding turns any non-ASCII character into '?', so such a password is
                // stored, and later returned, altered.
                System.Text.Encoding theEncoding = new System.Text.ASCIIEncoding();
                // A fixed 7-byte salt is written at the front, and RetrieveStoredCredentials skips
                // it by its length byte.
                byte[] saltArray = theEncoding.GetBytes("MyChild");
                byte[] domainArray = theEncoding.GetBytes(domainName);
                byte[] userArray = theEncoding.GetBytes(userName);
                byte[] passwordArray = theEncoding.GetBytes(password);

                byte[] hideArray = SharedHelpers.ByteArrayCombine(new byte[] { (byte)saltArray.Length },
                                                                            new byte[] { (byte)domainArray.Length },
                                                                            new byte[] { (byte)userArray.Length },
                                                                            saltArray,
                                                                            domainArray,
                                                                            userArray,
                                                                            passwordArray);

                // The combined bytes are protected for the current Windows user and stored as a
                // hex string, which UnprotectStoredBytes and HexStringToByteArray reverse.
                string hex = SharedHelpers.ByteArrayToHexString(
                    ProtectedData.Protect(hideArray, null, DataProtectionScope.CurrentUser));
                try
                {
                    RegistryKey currentUser = Registry.CurrentUser;
                    // Opened writable; the key is created when it does not exist yet.
                    RegistryKey settingsKey = currentUser.OpenSubKey(PROXY_SETTINGS_KEY, true);
                    if (settingsKey == null)
                        settingsKey = currentUser.CreateSubKey(PROXY_SETTINGS_KEY);

                    if (settingsKey != null)
                    {
                        settingsKey.SetValue(PROXY_SETTINGS_NAME, hex);
                        settingsKey.Close();
                    }
                    currentUser.Close();
                }
                catch
                {
                }
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Verbose, "Leave");
            }
        }

        /// <summary>
        /// Raised only from DetermineProxy, after both the no-credential and the Windows-credential
        /// pings were refused.
        /// </summary>
        public event EventHandler<OnlineProxyEventArgs> ProxyRequest;  // subscribe if proxy can be discovered

        /// <summary>
        /// Posts postData synchronously and returns the response body. It returns null when the
        /// root is empty or the exchange throws. postData must not be null: the UTF-8 conversion
        /// sits outside the inner try, so an ArgumentNullException would reach the caller.
        /// </summary>
        public string GetResponse(string urlRoot, string partUrl, string postData)
        {
            string result = null;
            // The AuthUserPass body carries a password, so it is replaced by a marker in every
            // trace below.
            string tracedData = partUrl == "/General/AuthUserPass" ? "[hidden]" : postData;
            Tracing.Tracing.Trace(TraceLevel.Verbose, "Enter ([{0}], [{1}], [{2}])", urlRoot, partUrl, tracedData);
            try
            {
                if (string.IsNullOrEmpty(urlRoot))
                {
                    _lastError = "Root Url Not Set";
                    return null;
                }

                _lastError = string.Empty;

                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(urlRoot + partUrl);
                // _proxy may be null here, which sends this request without any proxy.
                req.Proxy = _proxy;

                Tracing.Tracing.Trace(TraceLevel.Verbose, "Call [{0}] Proxy [{1}]", partUrl, _proxyDetail);
                Tracing.Tracing.TraceSpecial("PROXY-CALL", "Call [{0}] Proxy [{1}][{2}]", partUrl, _proxyDetail, req.Proxy);

                req.Method = "POST";
                req.Accept = "application/json";
                req.ContentType = "application/json";

                // convert string to stream
                byte[] byteArray = Encoding.UTF8.GetBytes(postData);
                // ContentLength must be the UTF-8 byte count, not the character count. For
                // example, "é" is one character but two bytes.
                req.ContentLength = byteArray.Length;

                try
                {
                    using (var stream = req.GetRequestStream())
                    {
                        stream.Write(byteArray, 0, byteArray.Length);
                        stream.Close();
                    }

                    result = null;
                    // HttpWebRequest.GetResponse throws WebException for error status codes, so
                    // server errors also end in the catch below with a null result.
                    using (WebResponse webres = req.GetResponse())
                    {
                        StreamReader reader = new StreamReader(webres.GetResponseStream());
                        result = reader.ReadToEnd();
                        _isConnected = true;
                    }

                }
                catch (Exception wx)
                {
                    Tracing.Tracing.Trace(TraceLevel.Pass, "JSON Error:\r\nUrlRoot [{3}]\r\nPartUrl [{4}]\r\nPostData [{5}]\r\nmsg [{0}]\r\nst [{1}]\r\nsrc [{2}]",
                    wx.Message,
                    wx.StackTrace,
                    wx.Source,
                    urlRoot,
                    partUrl,
                    tracedData);

                    if (_plugin != null)
                    {
                        _plugin.Status = OnlineStatus.Offline;
                    }
                    _isConnected = false;
                    result = null;
                }

                // These traces run on failure too, with an empty output.
                Tracing.Tracing.TraceSpecial("JSON", "Input: \r\n{0}", tracedData);
                Tracing.Tracing.TraceSpecial("JSON", "to: \r\n{0}", urlRoot + partUrl);
                Tracing.Tracing.TraceSpecial("JSON", "Output: \r\n{0}", result);
                return result;
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Verbose, "Leave ([{0}])", result);
            }
        }

        /// <summary>
        /// Same exchange as GetResponse but through the given proxy, and it leaves _plugin's status
        /// alone. Discovery relies on this, and on a WebException being traced and thrown on, so
        /// that it can tell a proxy refusal from a successful ping. The post data is traced
        /// unmasked, so it must only carry ping data.
        /// </summary>
        private string GetProxiedResponse(string urlRoot, string partUrl, string postData, IWebProxy proxy)
        {
            string result = null;
            Tracing.Tracing.Trace(TraceLevel.Verbose, "Enter ([{0}], [{1}], [{2}], [{3}])", urlRoot, partUrl, postData, proxy == null ? "null" : proxy.ToString());
            try
            {
                if (string.IsNullOrEmpty(urlRoot))
                {
                    _lastError = "Root Url Not Set";
                    return null;
                }

                _lastError = string.Empty;

                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(urlRoot + partUrl);
                req.Proxy = proxy;

                req.Method = "POST";
                req.Accept = "application/json";
                req.ContentType = "application/json";

                // convert string to stream
                byte[] byteArray = Encoding.UTF8.GetBytes(postData);
                req.ContentLength = byteArray.Length;

                try
                {
                    using (var stream = req.GetRequestStream())
                    {
                        stream.Write(byteArray, 0, byteArray.Length);
                        stream.Close();
                    }

                    result = null;
                    using (WebResponse webres = req.GetResponse())
                    {
                        StreamReader reader = new StreamReader(webres.GetResponseStream());
                        result = reader.ReadToEnd();
                    }

                }
                catch (Exception wx)
                {
                    Tracing.Tracing.Trace(TraceLevel.Pass, "JSON Error:\r\nUrlRoot [{3}]\r\nPartUrl [{4}]\r\nPostData [{5}]\r\nmsg [{0}]\r\nst [{1}]\r\nsrc [{2}]",
                    wx.Message,
                    wx.StackTrace,
                    wx.Source,
                    urlRoot,
                    partUrl,
                    postData);

                    // During discovery this is the probe instance's flag, so the instance doing
                    // discovery keeps its own connection state.
                    _isConnected = false;
                    result = null;
                    if (wx is WebException)
                        throw;
                }

                Tracing.Tracing.TraceSpecial("JSON", "Input: \r\n{0}", postData);
                Tracing.Tracing.TraceSpecial("JSON", "to: \r\n{0}", urlRoot + partUrl);
                Tracing.Tracing.TraceSpecial("JSON", "Output: \r\n{0}", result);
                return result;
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Verbose, "Leave ([{0}])", result);
            }
        }

        #endregion ProxyWork

        #region Comms Controls

        private void DoProxyFind()
        {
        }

        /// <summary>
        /// Changing Url leaves the proxy and its credentials as they are. DetermineProxy reads Url
        /// when it builds its probe instance, so set Url before running it.
        /// </summary>
        public string Url
        {
            get { return _urlRoot; }
            set
            {
                if (_urlRoot != value)
                {
                    _urlRoot = value;
                    DoProxyFind();
                }
            }
        }

        public bool IsConnected
        {
            get { return _isConnected; }
        }

        public string Mode
        {
            get { return _lastMode; }
            set { _lastMode = value; }
        }

        #endregion Comms Controls

        #region Smartcard Readers

        /// <summary>
        /// Returns a new list each time, so changing it does not change the registered readers.
        /// </summary>
        public List<CardReader> CardReaders
        {
            get
            {
                List<CardReader> result = new List<CardReader>();
                result.AddRange(_readers.Values);
                return result;
            }
        }

        /// <summary>
        /// descriptions must be at least as long as ids, or the loop throws. An id already
        /// registered keeps its first description. The check is repeated inside the lock so two
        /// threads cannot both add the same id.
        /// </summary>
        public void RegisterReaders(Guid[] ids, string[] descriptions)
        {
            for (int index = 0; index < ids.Length; index++)
                if (!_readers.ContainsKey(ids[index]))
                {
                    lock (_readers)
                    {
                        CardReader cr = new CardReader();
                        cr.Description = descriptions[index];
                        cr.ReaderID = ids[index];
                        if (!_readers.ContainsKey(ids[index])) _readers.Add(ids[index], cr);
                    }
                }
        }

        /// <summary>
        /// A reader whose ID is already registered is ignored, even when it is a different object
        /// with another description.
        /// </summary>
        public void RegisterReader(CardReader cr)
        {
            if (!_readers.ContainsKey(cr.ReaderID))
            {
                lock (_readers)
                {
                    if (!_readers.ContainsKey(cr.ReaderID)) _readers.Add(cr.ReaderID, cr);
                }
            }
        }

        /// <summary>
        /// Same first-wins rule as the other overloads. The reader object is built inside the lock
        /// and dropped when the id turns out to be taken.
        /// </summary>
        public void RegisterReader(Guid id, string description)
        {
            if (!_readers.ContainsKey(id))
            {
                lock (_readers)
                {
                    CardReader cr = new CardReader();
                    cr.ReaderID = id;
                    cr.Description = description;
                    if (!_readers.ContainsKey(cr.ReaderID)) _readers.Add(cr.ReaderID, cr);
                }
            }
        }

        public CardReader FindReader(Guid id)
        {
            if (_readers.ContainsKey(id))
                return _readers[id];

            CardReader result = new CardReader();
            result.ReaderID = id;
            result.Description = "Made Up " + id.ToString();
            return result;
        }

        #endregion Smartcard Readers

        #region Smartcard Protocol

        /// <summary>
        /// Returns an empty array when the server is unreachable or replies with nothing.
        /// </summary>
        public SmartcardCommand[] CardInserted(byte[] serialNumber, byte[] cardATR, Guid stationID, Guid readerID)
        {
            List<SmartcardCommand> result = new List<SmartcardCommand>();

            CardInsertedParameters request = new CardInsertedParameters();
            request.ATR = cardATR;
            request.Mode = _lastMode;
            request.Reader = FindReader(readerID);
            request.SerialNumber = serialNumber;
            request.StationID = stationID;

            string postData = JsonConvert.SerializeObject(request);
            string response = string.Empty;
            
            response = GetResponse(_urlRoot, "/Card/CardInserted", postData);

            if (!string.IsNullOrEmpty(response))
                result = JsonConvert.DeserializeObject<List<SmartcardCommand>>(response);

            return result.ToArray();
        }

        /// <summary>
        /// Sends back only the Card_Access commands. The serial number comes from the first command
        /// of the full list, whatever its type, so a null or empty list throws here.
        /// </summary>
        public SmartcardCommand[] ProcessResponse(SmartcardCommand[] completedCommandList, Guid stationID, Guid readerID)
        {
            Tracing.Tracing.Trace(TraceLevel.Verbose, "Enter ([{0}] cmds, [{1}], [{2}])",
                completedCommandList == null ? "null" : completedCommandList.Length.ToString(),
                stationID, readerID);
            try
            {
                Tracing.Tracing.TraceSpecial("CmdsToServer", "{0}", SharedHelpers.DumpCommandsAndAPDUs(completedCommandList));

                List<SmartcardCommand> result = new List<SmartcardCommand>();

                ProcessResponseParameters request = new ProcessResponseParameters();
                // The ATR is sent as an empty array, not null.
                request.ATR = new byte[0];
                request.CompletedCommandList = new List<SmartcardCommand>();
                foreach (SmartcardCommand cmd in completedCommandList)
                    if (cmd.GetCommandType() == CommandType.Card_Access)
                        request.CompletedCommandList.Add(cmd);
                request.Mode = _lastMode;
                request.Reader = FindReader(readerID);
                request.SerialNumber = completedCommandList[0].SerialNumber;
                request.StationID = stationID;

                string postData = JsonConvert.SerializeObject(request);

                string response = null;
                response = GetResponse(_urlRoot, "/Card/ProcessResponse", postData);

                if (!string.IsNullOrEmpty(response))
                    result = JsonConvert.DeserializeObject<List<SmartcardCommand>>(response);

                Tracing.Tracing.TraceSpecial("CmdsFromServer", "{0}", SharedHelpers.DumpCommandsAndAPDUs(result.ToArray()));

                return result.ToArray();
            }
            finally
            {
                Tracing.Tracing.Trace(TraceLevel.Verbose, "Leave");
            }
        }

        /// <summary>
        /// Posts an empty body and returns null, not an empty array, on failure.
        /// </summary>
        public byte[][] GetCardATRData()
        {
            byte[][] result = null;

            string response = null;
            response = GetResponse(_urlRoot, "/Card/GetCardATRData", string.Empty);
            if (!string.IsNullOrEmpty(response))
                result = JsonConvert.DeserializeObject<byte[][]>(response);

            return result;
        }

        /// <summary>
        /// A failed call returns false, the same as a card the server does not know.
        /// </summary>
        public bool IsCardKnown(string serialNumber)
        {
            bool result = false;
            IsCardKnownParameters request = new IsCardKnownParameters();
            request.SerialNumber = serialNumber;

            string postData = JsonConvert.SerializeObject(request);

            string response = string.Empty;
            response = GetResponse(_urlRoot, "/Card/IsCardKnown", postData);

            if (!string.IsNullOrEmpty(response))
                result = JsonConvert.DeserializeObject<bool>(response);

            return result;
        }

        #endregion Smartcard Protocol

        #region Client Widget Web Services

        /// <summary>
        /// Returns 0 when there is no body. DetermineProxy ignores the value and only watches for a
        /// thrown WebException.
        /// </summary>
        private int ProxyPing(int number, IWebProxy proxy)
        {
            int result = 0;

            PingParameters request = new PingParameters();
            request.RandomNumber = number;

            string postData = JsonConvert.SerializeObject(request);

            string response = null;
            response = GetProxiedResponse(_urlRoot, "/General/Ping", postData, proxy);

            if (!string.IsNullOrEmpty(response))
                result = JsonConvert.DeserializeObject<int>(response);

            return result;

        }

        /// <summary>
        /// Goes through GetResponse, so a failure marks the plugin Offline and returns 0. A caller
        /// cannot tell that from a reply of 0.
        /// </summary>
        public int Ping(int number)
        {
            int result = 0;

            PingParameters request = new PingParameters();
            request.RandomNumber = number;

            string postData = JsonConvert.SerializeObject(request);

            string response = null;
            response = GetResponse(_urlRoot, "/General/Ping", postData);

            if (!string.IsNullOrEmpty(response))
                result = JsonConvert.DeserializeObject<int>(response);

            return result;
        }

        /// <summary>
        /// DateTime.MinValue signals that no time was received.
        /// </summary>
        public DateTime GetServerTime()
        {
            DateTime result = DateTime.MinValue;
            string postData = string.Empty;

            string response = null;
            response = GetResponse(_urlRoot, "/General/GetServerTime", postData);
            if (!string.IsNullOrEmpty(response))
                result = JsonConvert.DeserializeObject<DateTime>(response);

            return result;
        }

        /// <summary>
        /// Sends every registered reader with each heartbeat. On failure it returns a new, default
        /// HeartbeatInfo, not null.
        /// </summary>
        public HeartbeatInfo DoHeartbeat(string serviceDescription, Guid stationID, string userData)
        {
            HeartbeatInfo result = new HeartbeatInfo();
            DoHeartbeatParameters request = new DoHeartbeatParameters();
            request.CardReaders = new List<CardReader>();
            request.CardReaders.AddRange(_readers.Values);
            request.ServiceDescription = serviceDescription;
            request.StationID = stationID;
            request.UserData = userData;

            string postData = JsonConvert.SerializeObject(request);

            string response = null;
            response = GetResponse(_urlRoot, "/General/DoHeartbeat", postData);
            if (!string.IsNullOrEmpty(response))
                result = JsonConvert.DeserializeObject<HeartbeatInfo>(response);
            return result;
        }

        /// <summary>
        /// Posts the bare array as the body rather than wrapping it in a parameter object. Returns
        /// an empty array on failure.
        /// </summary>
        public ComponentVersionInfo[] CheckComponentVersions(ComponentVersionInfo[] installedComponents)
        {
            List<ComponentVersionInfo> result = new List<ComponentVersionInfo>();

            string postData = JsonConvert.SerializeObject(installedComponents);

            string response = null;
            response = GetResponse(_urlRoot, "/General/CheckComponentVersions", postData);
            if (!string.IsNullOrEmpty(response))
                result = JsonConvert.DeserializeObject<List<ComponentVersionInfo>>(response);

            return result.ToArray();
        }

        /// <summary>
        /// The path matches the masking check in GetResponse, so the password stays out of the
        /// traces. A failure returns false, the same as a rejection.
        /// </summary>
        public bool AuthUserPass(Guid stationID, string username, string password)
        {
            bool result = false;

            AuthUserParameters request = new AuthUserParameters();
            request.Password = password;
            request.StationID = stationID;
            request.Username = username;

            string postData = JsonConvert.SerializeObject(request);

            string response = null;
            response = GetResponse(_urlRoot, "/General/AuthUserPass", postData);
            if (!string.IsNullOrEmpty(response))
                result = JsonConvert.DeserializeObject<bool>(response);

            return result;
        }

        /// <summary>
        /// Returns null when the call fails or the body is empty.
        /// </summary>
        public Skin GetSkin(Guid skinID)
        {
            Skin result = null;

            SkinParameters request = new SkinParameters();
            request.SkinID = skinID;

            string postData = JsonConvert.SerializeObject(request);

            string response = null;
            response = GetResponse(_urlRoot, "/General/GetSkin", postData);
            if (!string.IsNullOrEmpty(response))
                result = JsonConvert.DeserializeObject<Skin>(response);

            return result;
        }

        /// <summary>
        /// The reply is not used. A failure only shows through IsConnected and the plugin status.
        /// </summary>
        public void ReportError(Guid stationID, string errorInfo)
        {
            ReportErrorParameters request = new ReportErrorParameters();
            request.ErrorInfo = errorInfo;
            request.StationID = stationID;

            string postData = JsonConvert.SerializeObject(request);

            string response = null;
            response = GetResponse(_urlRoot, "/General/ReportError", postData);
        }
        #endregion Client Widget Web Services

        #region Client Personalisation Web Services

        /// <summary>
        /// false covers both a refusal and a failed call.
        /// </summary>
        public bool ResetStation(Guid stationID)
        {
            ResetStationParameters request = new ResetStationParameters();
            request.StationID = stationID;

            string postData = JsonConvert.SerializeObject(request);

            string response = null;
            response = GetResponse(_urlRoot, "/Personalisation/ResetStation", postData);
            if (!string.IsNullOrEmpty(response))
                return JsonConvert.DeserializeObject<bool>(response);
            return false;
        }

        /// <summary>
        /// Returns null, not an empty array, on failure.
        /// </summary>
        public string[] GetNumPrintJobsWaiting(Guid stationID)
        {
            GetNumPrintJobsWaitingParameters request = new GetNumPrintJobsWaitingParameters();
            request.StationID = stationID;

            string postData = JsonConvert.SerializeObject(request);

            string response = null;
            response = GetResponse(_urlRoot, "/Personalisation/GetNumPrintJobsWaiting", postData);
            if (!string.IsNullOrEmpty(response))
                return JsonConvert.DeserializeObject<string[]>(response);
            return null;
        }

        /// <summary>
        /// Builds the same body as CardInserted but with a fixed mode instead of _lastMode, and
        /// posts it to the personalisation path.
        /// </summary>
        public SmartcardCommand[] StartCardPersonalise(byte[] serialNumber, byte[] cardATR, Guid stationID, Guid readerID)
        {
            List<SmartcardCommand> result = new List<SmartcardCommand>();

            CardInsertedParameters request = new CardInsertedParameters();
            request.ATR = cardATR;
            request.Mode = "Personalise";
            request.Reader = FindReader(readerID);
            request.SerialNumber = serialNumber;
            request.StationID = stationID;

            string postData = JsonConvert.SerializeObject(request);

            string response = string.Empty;
            response = GetResponse(_urlRoot, "/Personalisation/StartCardPersonalise", postData);

            if (!string.IsNullOrEmpty(response))
                result = JsonConvert.DeserializeObject<List<SmartcardCommand>>(response);
            return result.ToArray();
        }

        /// <summary>
        /// Returns null on failure.
        /// </summary>
        public string[] EndCardPersonalise(Guid stationID, byte[] serialNumber, byte[] cardATR, bool success)
        {
            EndCardPersonaliseParameters request = new EndCardPersonaliseParameters();
            request.ATR = cardATR;
            request.SerialNumber = serialNumber;
            request.StationID = stationID;
            request.Success = success;

            string postData = JsonConvert.SerializeObject(request);

            string response = null;
            response = GetResponse(_urlRoot, "/Personalisation/EndCardPersonalise", postData);
            if (!string.IsNullOrEmpty(response))
                return JsonConvert.DeserializeObject<string[]>(response);
            return null;
        }

        /// <summary>
        /// isFront is sent as Front. Returns null on failure.
        /// </summary>
        public CardPrintData GetCardPrintData(Guid stationID, byte[] serialNumber, byte[] cardATR, bool isFront)
        {
            GetCardPrintDataParameters request = new GetCardPrintDataParameters();
            request.ATR = cardATR;
            request.Front = isFront;
            request.SerialNumber = serialNumber;
            request.StationID = stationID;

            string postData = JsonConvert.SerializeObject(request);

            string response = null;
            response = GetResponse(_urlRoot, "/Personalisation/GetCardPrintData", postData);
            if (!string.IsNullOrEmpty(response))
                return JsonConvert.DeserializeObject<CardPrintData>(response);
            return null;
        }

        #endregion Client Personalisation Web Services

    }

    #region Json Parameter Classes
    ////////////// Comms Serialiser ////////
    // Serialisers for json communication
    public class CardInsertedParameters
    {
        /// <summary>
        /// Property names become the JSON keys the server reads. Json.NET writes byte arrays as
        /// base64 strings.
        /// </summary>
        public byte[] SerialNumber { get; set; }
        public byte[] ATR { get; set; }
        public Guid StationID { get; set; }
        public CardReader Reader { get; set; }
        public string Mode { get; set; }

        /// <summary>
        /// Returns an empty string when no serial number is set; otherwise the bytes as a hex
        /// string.
        /// </summary>
        public string GetSerialNumberString()
        {
            string result = "";
            if ((SerialNumber != null) && (SerialNumber.Length != 0))
                result = SharedHelpers.ByteArrayToHexString(SerialNumber);
            return result;
        }
    }

    /// <summary>
    /// Reuses the card-insert fields and adds the commands the card has completed.
    /// </summary>
    public class ProcessResponseParameters : CardInsertedParameters
    {
        public List<SmartcardCommand> CompletedCommandList { get; set; }
    }

    /// <summary>
    /// Serialized inside card requests and heartbeats, and used as the dictionary value, keyed by
    /// ReaderID.
    /// </summary>
    public class CardReader
    {
        public Guid ReaderID { get; set; }
        public string Description { get; set; }
    }
    public class AuthUserParameters
    {
        public Guid StationID { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
    public class ReportErrorParameters
    {
        public Guid StationID { get; set; }
        public string ErrorInfo { get; set; }
    }

    public class DoHeartbeatParameters
    {
        public Guid StationID { get; set; }
        public string ServiceDescription { get; set; }
        public List<CardReader> CardReaders { get; set; }
        public string UserData { get; set; }
    }
    public class PingParameters
    {
        public int RandomNumber { get; set; }
    }
    public class SkinParameters
    {
        public Guid SkinID { get; set; }
    }
    public class IsCardKnownParameters
    {
        public string SerialNumber { get; set; }
    }
    public class ResetStationParameters
    {
        public Guid StationID { get; set; }
    }

    public class GetNumPrintJobsWaitingParameters
    {
        public Guid StationID { get; set; }
    }

    public class GetCardPrintDataParameters
    {
        public Guid StationID { get; set; }
        public byte[] SerialNumber { get; set; }
        public byte[] ATR { get; set; }
        public bool Front { get; set; }
    }
    public class EndCardPersonaliseParameters
    {
        public Guid StationID { get; set; }
        public byte[] SerialNumber { get; set; }
        public byte[] ATR { get; set; }
        public bool Success { get; set; }
    }

    public class DoHeartBeatParameters
    {
        public Guid StationID { get; set; }
        public string ServiceDescription { get; set; }
        public List<CardReader> CardReaders { get; set; }
        public string UserData { get; set; }
    }
    #endregion Json Parameter Classes
}
