using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using OBMETRO.SmartCard.Client.Online;
using OBMETRO.SmartCard.Client.Plugins;
using OBMETRO.SmartCard.Client.Plugins.Json;
using Xunit;
using static OBMETRO.Tests.Online.OnlineTests;

namespace OBMETRO.Tests.SDK {
    /// <summary>
    /// A proxy on 127.0.0.1 that asks for Basic credentials (407) and, once given the right ones,
    /// passes the request on to the server stand-in, for which it resolves the name obmetro.test
    /// (Mono never sends loopback addresses through a proxy).
    /// </summary>
    sealed class AuthenticatingProxy : IDisposable {
        /// <summary>
        /// Port 0 lets the system pick a free port. Address reads the actual port once the listener
        /// has started.
        /// </summary>
        readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        readonly string _expected;
        public readonly System.Collections.Concurrent.ConcurrentQueue<string> Paths = new System.Collections.Concurrent.ConcurrentQueue<string>();

        public AuthenticatingProxy(string user, string password) {
            // Basic credentials are the Base64 of "user:password" in ASCII, kept here as the
            // complete header line.
            _expected = "Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(user + ":" + password));
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Address { get { return "http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port + "/"; } }

        void Serve() {
            try {
                while (true) {
                    TcpClient client = _listener.AcceptTcpClient();
                    new Thread(() => Answer(client)) { IsBackground = true }.Start();
                }
            } catch (SocketException) { } catch (ObjectDisposedException) { }
        }

        // Mono may send the next request on a connection it has been told to close, so each
        // connection is kept open and answered until the client closes it.
        void Answer(TcpClient client) {
            try {
                using (client)
                using (NetworkStream stream = client.GetStream()) {
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string[] head;
                    // The Select is lazy, so ReadLine is called only until the blank line that
                    // ends the head and the next request stays unread. A null line at end of
                    // stream also stops it, and an empty head means the client has closed the
                    // connection.
                    while ((head = Enumerable.Repeat(0, 100).Select(_ => reader.ReadLine()).TakeWhile(l => !string.IsNullOrEmpty(l)).ToArray()).Length > 0) {
                        // A request with no Content-Length gets 0 from FirstOrDefault and no body
                        // is read. 15 is the length of "Content-Length:".
                        int length = head.Where(l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)).Select(l => int.Parse(l.Substring(15).Trim())).FirstOrDefault();
                        char[] body = new char[length];
                        // Read may return fewer characters than asked for, so it loops until the
                        // whole body is in.
                        for (int at = 0; at < length; ) at += reader.Read(body, at, length - at);
                        string answer = "HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"test\"\r\nContent-Length: 0\r\n\r\n";
                        // This compares whole lines, so the header name, case and spacing must
                        // match the line built in the constructor exactly.
                        if (head.Contains(_expected)) {
                            // A request sent to a proxy carries the absolute URL in its request
                            // line, so the second field holds scheme, host and path. Only requests
                            // that passed authentication are recorded here.
                            Paths.Enqueue(head[0].Split(' ')[1]);
                            // Setting Proxy to null makes the forwarded call go straight to the
                            // server rather than through any proxy.
                            using (WebClient web = new WebClient { Proxy = null }) {
                                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                                string reply = web.UploadString(head[0].Split(' ')[1].Replace("obmetro.test", "127.0.0.1"), new string(body));
                                // Content-Length counts UTF-8 bytes, matching the encoding used to
                                // write the answer below.
                                answer = "HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: " + Encoding.UTF8.GetByteCount(reply) + "\r\n\r\n" + reply;
                            }
                        }
                        byte[] bytes = Encoding.UTF8.GetBytes(answer);
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
            } catch (IOException) { }
        }

        public void Dispose() { _listener.Stop(); }
    }

    /// <summary>
    /// Tests in one collection run one after another, so two tests never share the message loop,
    /// the registry key or the form.
    /// </summary>
    [Collection("WinForms")]
    public class ProxyTests {
        const string Url = "http://obmetro.test:18080/serviceApi/";
        const string StoredKey = @"Software\Northwind Labs\SmartcardClient\Proxy";

        static JsonSyncWrapper Through(AuthenticatingProxy proxy) {
            return new JsonSyncWrapper { Url = Url, ProxyAddress = proxy.Address };
        }

        [Fact]
        public void TheProxyRequestEventSuppliesTheCredentials() {
            using (AuthenticatingProxy proxy = new AuthenticatingProxy("station", "pr0xy")) {
                JsonSyncWrapper sync = Through(proxy);
                int asked = 0;
                sync.ProxyRequest += (s, e) => { asked++; e.UserName = "station"; e.Password = "pr0xy"; };
                sync.DetermineProxy();
                Assert.Equal(1, asked);
                Assert.True(sync.IsProxied);
                Assert.Equal(77, sync.Ping(77));
                // Only authenticated requests are recorded, so this count includes the one made
                // while the proxy was being determined as well as the ping.
                Assert.Equal(2, proxy.Paths.Count);

                JsonSyncWrapper direct = new JsonSyncWrapper { Url = "http://127.0.0.1:18080/serviceApi/" };
                direct.DetermineProxy();   // no proxy, nothing to ask
                Assert.Equal(78, direct.Ping(78));
                Assert.False(direct.IsProxied);
            }
        }

        [Fact]
        public void CredentialsTypedIntoTheProxyFormAreStoredAndUsedNextTime() {
            // The stored key is removed first so that no saved credentials answer the proxy before
            // the form does. Passing false means a missing key is not an error.
            Registry.CurrentUser.DeleteSubKeyTree(StoredKey, false);
            using (AuthenticatingProxy proxy = new AuthenticatingProxy("station", "pr0xy")) {
                int forms = 0;
                // A Forms timer ticks on this thread's message loop, so it fires while the proxy
                // form runs its dialog loop. Setting DialogResult then closes that form.
                System.Windows.Forms.Timer typist = new System.Windows.Forms.Timer { Interval = 100 };
                typist.Tick += (s, e) => {
                    ProxyForm form = Application.OpenForms.OfType<ProxyForm>().FirstOrDefault();
                    // Ticks can come before the form is shown or while it is closing, and those
                    // ticks must not count as a second form.
                    if (form == null || !form.Visible) return;
                    forms++;
                    form.tbUserName.Text = "station";
                    form.tbPassword.Text = "pr0xy";
                    form.cbPersist.Checked = true;
                    form.DialogResult = DialogResult.OK;
                };
                typist.Start();
                JsonSyncWrapper sync = Through(proxy);
                sync.DetermineProxy();
                Assert.Equal(1, forms);
                Assert.Equal(5, sync.Ping(5));
                Assert.NotNull(Registry.CurrentUser.OpenSubKey(StoredKey).GetValue("ProxySettings"));

                JsonSyncWrapper later = Through(proxy);
                later.ProxyRequest += (s, e) => { e.UserName = "station"; e.Password = "wrong"; };
                later.DetermineProxy();   // the stored credentials answer after the event's fail; no form this time
                typist.Stop();
                Assert.Equal(1, forms);
                Assert.Equal(6, later.Ping(6));
            }
            Registry.CurrentUser.DeleteSubKeyTree(StoredKey, false);
        }

        // These run inside the test's AppDomain, so they hand their findings back as domain data.
        static void ConnectThroughTheProxy() {
            OnlinePlugin plugin = new OnlinePlugin();
            int asked = 0;
            // The sender must be the plugin itself, not an inner wrapper.
            plugin.ProxyRequest += (s, e) => { asked++; Assert.Same(plugin, s); e.UserName = "station"; e.Password = "pr0xy"; };
            AppDomain.CurrentDomain.SetData("plugin", plugin);
            AppDomain.CurrentDomain.SetData("connected", Wait(() => plugin.Connected));
            AppDomain.CurrentDomain.SetData("asked", asked);
        }

        static void ReadTheServerTime() {
            AppDomain.CurrentDomain.SetData("time", ((OnlinePlugin)AppDomain.CurrentDomain.GetData("plugin")).ServerDateTime);
        }

        [Fact]
        public void TheOnlinePluginsProxyRequestHandlerGivesARouteItsCredentialsAndTheServerTimeComesThroughIt() {
            using (AuthenticatingProxy proxy = new AuthenticatingProxy("station", "pr0xy")) {
                string folder;
                AppDomain domain = Tracing.TracingTests.NewDomain("OnlineOBMETROConfig", typeof(Config).AssemblyQualifiedName,
                    "<OnlineOBMETROConfig UrlRoot=\"" + Url + "\" ProxyAddresses=\"" + proxy.Address + "\" UseNoProxy=\"false\" UseSystemProxy=\"false\" StartTimeout=\"0\"/>", out folder);
                try {
                    domain.DoCallBack(ConnectThroughTheProxy);
                    Assert.True((bool)domain.GetData("connected"));
                    Assert.Equal(1, (int)domain.GetData("asked"));
                    Func<int> serverTimes = () => proxy.Paths.Count(p => p.EndsWith("/General/GetServerTime"));
                    Until(() => serverTimes() == 1);   // read once on connecting
                    domain.DoCallBack(ReadTheServerTime);
                    // Reading ServerDateTime sends a new request through the proxy instead of
                    // reusing the value read on connecting.
                    Assert.Equal(2, serverTimes());
                    // The time is compared as UTC within one minute either side of now.
                    Assert.InRange((DateTime)domain.GetData("time"), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
                } finally {
                    // Unloading in finally drops the plugin's static state even when an assertion
                    // fails.
                    AppDomain.Unload(domain);
                }
            }
        }
    }
}
