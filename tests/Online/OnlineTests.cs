/*
 * Tests the online plug-in against a local HTTP server whose state the tests read back as JSON
 * from /Stub/State. Most tests share one plug-in that the Connected fixture creates and starts. As
 * they run, they change its station ID, mode and status, so each test switches to a station of its
 * own. Two tests instead build a fresh plug-in inside a separate AppDomain with its own config,
 * and the static callbacks hand their results back as domain data. Wait and Until poll a
 * condition, ServerState and Station read the server's view, and Answer fills in card replies.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using OBMETRO.SmartCard.Client;
using OBMETRO.SmartCard.Client.Online;
using OBMETRO.SmartCard.Client.Plugins;
using OBMETRO.Tests.Reader;
using Xunit;

namespace OBMETRO.Tests.Online {
    /// <summary>
    /// The plug-in as the consuming program creates it, against stubs/OnlineServer on
    /// 127.0.0.1:18080 (the test .config's UrlRoot), which scripts/services.sh starts.
    /// </summary>
    public class OnlineTests : IClassFixture<OnlineTests.Connected> {
        /// <summary>
        /// xUnit creates this fixture once and hands the same instance to every test in the class.
        /// The plug-in is therefore connected and started before any test runs.
        /// </summary>
        public class Connected {
            public readonly OnlinePlugin Plugin = new OnlinePlugin();
            public readonly OnlineStatus StatusOnceConnected;
            public Connected() {
                // The status is read only after the connection is made and before Start is called,
                // so it records what connecting alone set.
                Until(() => Plugin.Connected);
                StatusOnceConnected = Plugin.Status;
                Plugin.Start();   // as the consuming program does
            }
        }

        readonly OnlinePlugin _plugin;
        readonly Connected _connected;
        public OnlineTests(Connected connected) { _plugin = connected.Plugin; _connected = connected; }

        /// <summary>
        /// Polls every 100 ms, up to seconds × 10 times (150 polls for the default 15 s), then
        /// checks once more. It returns the condition's final value, not whether the time ran out.
        /// </summary>
        internal static bool Wait(Func<bool> done, int seconds = 15) {
            for (int i = 0; i < seconds * 10 && !done(); i++) Thread.Sleep(100);
            return done();
        }

        /// <summary>
        /// Fails the test when the condition is still false after the time allowed.
        /// </summary>
        internal static void Until(Func<bool> done, int seconds = 15) {
            Assert.True(Wait(done, seconds));
        }

        internal static JObject ServerState(int port = 18080) {
            // Each call downloads a fresh snapshot, so values polled through it change between
            // calls.
            using (WebClient web = new WebClient()) return JObject.Parse(web.DownloadString("http://127.0.0.1:" + port + "/Stub/State"));
        }

        /// <summary>
        /// A station the server has no entry for comes back as null, which the station-reset check
        /// relies on.
        /// </summary>
        static JToken Station(Guid id) { return ServerState()["Stations"][id.ToString()]; }

        static byte[] Serial = SharedHelpers.HexStringToByteArray("A1A2A3A4");

        /// <summary>Answers the card commands of a payload as the T=1 card stand-in would.</summary>
        static void Answer(DataPayload payload, byte[] icSerial) {
            // Only Card_Access commands get replies, so the Message_Info entries are left
            // untouched.
            foreach (SmartcardCommand c in payload.CommandList.Where(c => c.GetCommandType() == CommandType.Card_Access)) {
                // A GET DATA reply is 3 header bytes, then 42 data bytes, then 90 00. The data is
                // 13 zero bytes, the serial, and zero padding. With an 8-byte serial the padding
                // is 42 - 13 - 8 = 21 bytes, giving 47 bytes in all.
                c.APDU.RXData = c.APDU.Instruction == 0xCA
                    ? new byte[] { 0x9F, 0x7F, 42 }.Concat(new byte[13]).Concat(icSerial).Concat(new byte[42 - 13 - icSerial.Length]).Concat(new byte[] { 0x90, 0x00 }).ToArray()
                    : new byte[] { 0x90, 0x00 };
                c.Done = true;
            }
        }

        [Fact]
        public void ConnectingReadsTheServersTimeAtrsAndSkin() {
            Assert.Equal("Online", _connected.StatusOnceConnected.ToString());
            Assert.Equal("http://127.0.0.1:18080/serviceApi/", _plugin.ConnectedUrl);
            Assert.InRange(_plugin.ServerDateTime, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
            // The server's ATR entries come back in its order, T=1 card first, in the same layout
            // ReaderTests.Registered builds.
            Assert.Equal(new[] { ReaderTests.Registered(ReaderTests.T1Clean, ReaderTests.ReadSerial), ReaderTests.Registered(ReaderTests.T0Clean, ReaderTests.ReadSerial) }, _plugin.RegisteredATRs);
            Assert.StartsWith("OBMETRO", _plugin.CurrentSkin.TextParts[0].Text);
            Assert.True(_plugin.Ping());
            Assert.Equal("http://127.0.0.1:18080/", _plugin.GetSyncServiceURL());

            List<OnlineStatusEventArgs> changes = new List<OnlineStatusEventArgs>();
            _plugin.StatusChanged += (s, e) => changes.Add(e);
            _plugin.Status = OnlineStatus.Started;
            // Setting the status it already has raises no event, so the two Started assignments
            // give a single entry.
            _plugin.Status = OnlineStatus.Started;
            _plugin.Status = OnlineStatus.Online;
            Assert.Equal(new[] { OnlineStatus.Started, OnlineStatus.Online }, changes.Select(e => e.Status).ToArray());
            Assert.Same(_plugin, changes[0].Plugin);
            _plugin.Unlock();
            Assert.True(_plugin.Locked);   // the online plug-in always asks for a log-on
        }

        [Fact]
        public void UsersAndVersionsAreCheckedByTheServer() {
            Assert.True(_plugin.AuthenticateUserPassword(_plugin.StationID, "operator", "card-secret"));
            Assert.False(_plugin.AuthenticateUserPassword(_plugin.StationID, "operator", "guess"));
            Assert.False(_plugin.AuthenticateUserPassword(_plugin.StationID, "nobody", "card-secret"));
            // Only the component whose server version differs from the one given comes back. Here
            // that is the online DLL, whose server minor is 2.
            ComponentVersionInfo[] differing = _plugin.CheckVersions(new[] {
                new ComponentVersionInfo { DllName = "OBMETRO.SmartCard.Client.Online.dll", InstalledMajor = 1 },
                new ComponentVersionInfo { DllName = "ReaderPCSCNet.dll", InstalledMajor = 1 } });
            Assert.Equal("OBMETRO.SmartCard.Client.Online.dll", differing.Single().DllName);
            Assert.Equal(2, differing[0].ServerMinor);
        }

        [Fact]
        public void ReadersHeartbeatsModeAndStationResetReachTheServer() {
            // A new station ID keeps this test's server record apart from the other tests'.
            Guid station = Guid.NewGuid(), reader = Guid.NewGuid();
            _plugin.StationID = station;
            // The readers are sent to the server at once, so the station read just below already
            // lists them.
            _plugin.SetReaders(new[] { reader }, new[] { "Virtual PCD 00 00" });
            Assert.Contains(reader, _plugin.ReaderIDs);
            Assert.Contains("Virtual PCD 00 00", _plugin.ReaderNames);
            JToken seen = Station(station);
            Assert.Contains("Virtual PCD 00 00", seen["Readers"].Select(r => (string)r["Description"]));
            Assert.Contains("OBMETRO Online Smartcard v3.5.0.0", seen["ServiceDescriptions"].Select(d => (string)d));

            Assert.True(_plugin.IsRunning);
            int before = (int)Station(station)["Heartbeats"];
            // Waiting for at least two more beats shows heartbeats repeat, rather than a single
            // one being sent.
            Until(() => (int)Station(station)["Heartbeats"] > before + 1);
            _plugin.Stop();
            // Stop does not end the heartbeat at once, so IsRunning is polled until it turns
            // false.
            Until(() => !_plugin.IsRunning);
            _plugin.ResetStation();
            Assert.Null(Station(station));
            _plugin.Start();
            Assert.True(_plugin.IsRunning);

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Reference Point\SmartcardClient\Plugins\Online"))
                key.SetValue("Mode", "Inspect");
            _plugin.UpdateSettings();
            // The key is deleted before Mode is read, so the Inspect mode must come from the
            // settings UpdateSettings loaded.
            Registry.CurrentUser.DeleteSubKey(@"Software\Reference Point\SmartcardClient\Plugins\Online");
            Assert.Equal("Inspect", _plugin.Mode);
            Assert.Equal("Reading card in Inspect mode", _plugin.CardInserted(Serial, ReaderTests.T1Clean, reader).CommandList[0].Message);
            // The mode is cleared so later tests on the shared plug-in get an ordinary
            // conversation.
            _plugin.Mode = "";
        }

        [Fact]
        public void ACardConversationRunsToItsEnd() {
            Assert.True(_plugin.CanProcess(Serial, ReaderTests.T1Clean));
            // Only the full registered ATR matches. Its first five bytes alone do not.
            Assert.False(_plugin.CanProcess(Serial, ReaderTests.T1Clean.Take(5).ToArray()));
            _plugin.StationID = Guid.NewGuid();   // a station the server has not switched skin for
            List<Skin> skins = new List<Skin>();
            _plugin.SkinChange += (s, e) => skins.Add(e.Skin);

            DataPayload payload = _plugin.CardInserted(Serial, ReaderTests.T1Clean, Guid.NewGuid());
            Assert.True(payload.IsT1);
            Assert.Equal(Serial, payload.CardSerial);
            // The first stage is a message plus two card accesses, which Answer fills in before
            // the payload goes back.
            Assert.Equal(new[] { CommandType.Message_Info, CommandType.Card_Access, CommandType.Card_Access }, payload.CommandList.Select(c => c.GetCommandType()).ToArray());
            Answer(payload, new byte[] { 0xC1, 0xC2, 0xC3, 0xC4, 0xC5, 0xC6, 0xC7, 0xC8 });

            payload = _plugin.ProcessCommandList(payload, Guid.NewGuid());
            // The answered payload moves the conversation to stage 2, whose message carries both
            // the card serial and the IC serial in hex.
            Assert.Equal(2, payload.StageAt);
            Assert.Equal(new[] { CommandType.Message_Info, CommandType.End_Conversation }, payload.CommandList.Select(c => c.GetCommandType()).ToArray());
            Assert.Equal("Card A1A2A3A4 read, IC serial C1C2C3C4C5C6C7C8", payload.CommandList[0].Message);
            Assert.Equal("OBMETRO Card Read", skins.Single().TextParts[0].Text);
            // The server records the IC serial from the GET DATA reply, not the card serial passed
            // to CardInserted.
            Assert.Contains("C1C2C3C4C5C6C7C8", Station(_plugin.StationID)["CardsRead"].Select(c => (string)c));

            payload = _plugin.ProcessCommandList(payload, Guid.NewGuid());
            Assert.Equal(CommandType.Finished, payload.CommandList.Single().GetCommandType());

            // Across the whole conversation the skin changed only once, at stage 2.
            Assert.Single(skins);
        }

        [Fact]
        public void PersonalisationCallsAndTheInformationPanel() {
            Guid station = _plugin.StationID = Guid.NewGuid();
            // Taking the card serial from the new station's first three bytes gives each run a
            // card the server has not seen.
            byte[] serial = station.ToByteArray().Take(3).ToArray();
            string hex = SharedHelpers.ByteArrayToHexString(serial);
            SmartcardCommand[] start = _plugin.RawSync.StartCardPersonalise(serial, ReaderTests.T1Clean, station, Guid.NewGuid());
            Assert.Equal("Personalising card " + hex, start[0].Message);
            // Here the result is the hex serials of the cards waiting to print, not a count.
            Assert.Equal(new[] { hex }, _plugin.RawSync.GetNumPrintJobsWaiting(station));
            CardPrintData front = _plugin.RawSync.GetCardPrintData(station, serial, ReaderTests.T1Clean, true);
            Assert.Equal("Card " + hex, front.TextParts[0].Text);
            Assert.Equal(new[] { hex }, front.QRCodeParts[0].Data);
            // Print data for a serial with no job waiting comes back as null.
            Assert.Null(_plugin.RawSync.GetCardPrintData(station, new byte[] { 9 }, ReaderTests.T1Clean, true));
            Assert.False(_plugin.RawSync.IsCardKnown(hex));
            Assert.Equal(new[] { "Card " + hex + " personalised" }, _plugin.RawSync.EndCardPersonalise(station, serial, ReaderTests.T1Clean, true));
            // A card counts as known only once EndCardPersonalise has run, and its print job then
            // leaves the queue.
            Assert.True(_plugin.RawSync.IsCardKnown(hex));
            Assert.Empty(_plugin.RawSync.GetNumPrintJobsWaiting(station));
            _plugin.RawSync.ReportError(station, "printer jammed");
            Assert.Equal("printer jammed", (string)Station(station)["Errors"][0]);

            string[] texts = _plugin.Information.Controls.Cast<Control>().Select(c => c.Text).ToArray();
            Assert.Equal("OBMETRO.SmartCard.Client.Online v" + _plugin.Version.ToString(4), texts[0]);
            Assert.Contains("URL: http://127.0.0.1:18080/serviceApi/", texts);
            Assert.Contains("Connected: True", texts);
            Assert.Contains(SharedHelpers.ByteArrayToHexString(ReaderTests.T1Clean) + " [..O.............]", texts);
        }

        // These run inside the test's AppDomain, so they hand their findings back as domain data.
        static void ConnectWhenTheServerComes() {
            // The handler and the polling code below both lock the list, so adds and reads never
            // overlap.
            List<string> messages = new List<string>();
            OnlinePlugin plugin = new OnlinePlugin();
            plugin.ShowMessage += (s, e) => { lock (messages) messages.Add(e.Message); };
            // The plug-in and its message list are left in this domain's data so that Reconnected,
            // a later callback in the same domain, can pick them up.
            AppDomain.CurrentDomain.SetData("plugin", plugin);
            AppDomain.CurrentDomain.SetData("messages", messages);
            // No server listens on port 18081 yet, so the plug-in should drop to Offline.
            AppDomain.CurrentDomain.SetData("disconnected", Wait(() => plugin.Status == OnlineStatus.Offline));
            AppDomain.CurrentDomain.SetData("pinged", plugin.Ping());
            // The sum is 0 only when both lists are empty.
            AppDomain.CurrentDomain.SetData("readers", plugin.ReaderIDs.Length + plugin.ReaderNames.Length);
            AppDomain.CurrentDomain.SetData("atrs", plugin.RegisteredATRs);
            // The 1 in the message comes from ReconnectInterval="1s" in this domain's config.
            AppDomain.CurrentDomain.SetData("retrying", Wait(() => { lock (messages) return messages.Contains("Reconnecting in 1 seconds."); }));
        }

        static void Reconnected() {
            OnlinePlugin plugin = (OnlinePlugin)AppDomain.CurrentDomain.GetData("plugin");
            List<string> messages = (List<string>)AppDomain.CurrentDomain.GetData("messages");
            // Success needs both a "Fastest proxy is" message and Connected being true.
            AppDomain.CurrentDomain.SetData("connected", Wait(() => { lock (messages) return messages.Any(m => m.StartsWith("Fastest proxy is ")); }) && plugin.Connected);

            AppDomain.CurrentDomain.SetData("atrs", plugin.RegisteredATRs);
            // A snapshot is taken under the lock, so the test reads a fixed list while the handler
            // may still be adding to it.
            lock (messages) AppDomain.CurrentDomain.SetData("messages", messages.ToArray());
            plugin.Stop();
        }

        [Fact]
        public void WithoutAServerItGoesDisconnectedAndReconnectsWhenItComes() {
            string folder;
            // The plug-in in the new domain points at port 18081. Starting a server there leaves
            // the shared server on 18080 alone.
            AppDomain domain = Tracing.TracingTests.NewDomain("OnlineOBMETROConfig", typeof(Config).AssemblyQualifiedName,
                "<OnlineOBMETROConfig UrlRoot=\"http://127.0.0.1:18081/serviceApi/\" HeartbeatInterval=\"1s\" ReconnectInterval=\"1s\" StartTimeout=\"50\"/>", out folder);
            Process server = null;
            try {
                // DoCallBack runs the static method inside the new domain, where its config
                // applies.
                domain.DoCallBack(ConnectWhenTheServerComes);
                Assert.True((bool)domain.GetData("disconnected"));
                Assert.False((bool)domain.GetData("pinged"));
                Assert.Equal(0, (int)domain.GetData("readers"));
                Assert.Equal(new byte[][] { new byte[0] }, (byte[][])domain.GetData("atrs"));
                Assert.True((bool)domain.GetData("retrying"));
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "OnlineServer", "bin", "Debug", "net48", "OnlineServer.exe");
                // The server starts only after the offline checks, so the plug-in has to reconnect
                // on its own.
                server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" 18081") { UseShellExecute = false, RedirectStandardOutput = true });
                domain.DoCallBack(Reconnected);
                Assert.True((bool)domain.GetData("connected"));
                // After reconnecting, the plug-in has both of the server's registered ATRs, in
                // place of the single empty one it had while offline.
                Assert.Equal(2, ((byte[][])domain.GetData("atrs")).Length);
                Assert.Contains((string[])domain.GetData("messages"), m => m.StartsWith("Fastest proxy is "));
            } finally {
                // Killing the server and unloading the domain in finally frees port 18081 and the
                // domain even when an assertion fails.
                if (server != null) server.Kill();
                AppDomain.Unload(domain);
            }
        }

        static void MadeWithABrokenConfig() {
            OnlinePlugin plugin = new OnlinePlugin();
            plugin.Start();
            plugin.Stop();   // before its heartbeat thread has run
            // Waits up to 5 seconds rather than the default 15.
            AppDomain.CurrentDomain.SetData("stopped", Wait(() => !plugin.IsRunning, 5));
            plugin.Start();   // as the consuming program does
            AppDomain.CurrentDomain.SetData("running", Wait(() => plugin.IsRunning));
            plugin.Stop();
        }

        [Fact]
        public void AConfigThatDoesNotLoadStillMakesAPluginThatStartsAndStops() {
            string folder;
            // "soon" is not a number, so this config section fails to load. The plug-in must still
            // start and stop.
            AppDomain domain = Tracing.TracingTests.NewDomain("OnlineOBMETROConfig", typeof(Config).AssemblyQualifiedName, "<OnlineOBMETROConfig UrlRoot=\"http://127.0.0.1:18081/serviceApi/\" StartTimeout=\"soon\"/>", out folder);
            try {
                domain.DoCallBack(MadeWithABrokenConfig);
                Assert.True((bool)domain.GetData("stopped"));
                Assert.True((bool)domain.GetData("running"));
            } finally {
                AppDomain.Unload(domain);
            }
        }
    }
}
