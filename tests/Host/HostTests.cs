/*
 * Runs the example host program under Mono as a separate process, passing an operator name and
 * password. The test waits up to two minutes for the host to exit with code 0. It then checks the
 * host's output lines for the connection, the log-on, the card read and the conversation's end.
 * Finally it checks that the online server recorded the card's serial and that a log file named
 * with today's date was written.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using OBMETRO.Tests.Online;
using Xunit;

namespace OBMETRO.Tests.Host {
    [Collection("Card readers")]   // closing a card unpowers it for every other holder
    public class HostTests {
        [Fact]
        public void TheHostRunsBothPluginsAndTheCardToTheEnd() {
            // Climbs four folders from the test's output directory to the repository's examples
            // folder.
            string folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "examples", "Host", "bin", "Debug", "net48"));
            ProcessStartInfo start = new ProcessStartInfo("mono", "WindowsClient35.exe operator card-secret") {
                WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true };
            string output;
            using (Process host = Process.Start(start)) {
                // Standard output is read to its end before waiting, so a full output pipe cannot
                // block the host from exiting.
                output = host.StandardOutput.ReadToEnd();
                Assert.True(host.WaitForExit(120000));
                Assert.Equal(0, host.ExitCode);
            }
            Assert.Contains("host: online connected: True to http://127.0.0.1:18080/serviceApi/", output);
            Assert.Contains("host: AuthenticateUserPassword operator: accepted", output);
            Assert.Contains("host: GetCardATRAndSerial: 01-02-03-04-05-06-07-08-81-80-4F", output);
            Assert.Contains("host: round 2 Message_Info: Card 0102030405060708 read, IC serial 0102030405060708", output);
            Assert.Contains("host: round 2 End_Conversation", output);
            Assert.Contains("0102030405060708", OnlineTests.ServerState()["Stations"][Guid.Empty.ToString()]["CardsRead"].Select(c => (string)c));
            Assert.True(File.Exists(Path.Combine(folder, "logs", "WindowsClient35." + DateTime.Now.ToString("yyyy-MM-dd") + ".log")));
        }
    }
}
