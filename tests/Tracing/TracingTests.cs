/*
 * Runs each tracing scenario inside a throwaway AppDomain built from a generated config file, then
 * checks the files, message queues or event log it left behind from the outer domain. RunInDomain
 * has NewDomain write the TraceConfig section into a fresh temporary folder, runs a static
 * callback inside that domain, unloads the domain and returns the folder so the test can read the
 * output. Callbacks find their folder through the "dir" data slot. Most callbacks that write files
 * finish with Stop before the test reads the files.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Messaging;
using System.Threading;
using Microsoft.Win32;
using OBMETRO.Tracing;
using Xunit;
using TraceLevel = OBMETRO.Tracing.TraceLevel;

namespace OBMETRO.Tests.Tracing {
    /// <summary>
    /// Tracing keeps its configuration in static fields, so each test runs it in a fresh
    /// AppDomain whose .config holds the TraceConfig section under test.
    /// </summary>
    public class TracingTests {
        /// <summary>
        /// Unloading in finally throws away the domain and its static tracing state even when the
        /// callback throws. The folder is returned, not deleted, so output files stay on disk for
        /// the caller to read.
        /// </summary>
        internal static string RunInDomain(string traceConfig, CrossAppDomainDelegate body) {
            string folder;
            AppDomain domain = NewDomain("TraceConfig", "OBMETRO.Tracing.Config, OBMETRO.Tracing", traceConfig, out folder);
            try {
                domain.DoCallBack(body);
            } finally {
                AppDomain.Unload(domain);
            }
            return folder;
        }

        /// <summary>
        /// A new AppDomain whose .config declares one section and holds sectionXml, with $DIR
        /// standing for a new folder of its own (its data "dir").
        /// </summary>
        internal static AppDomain NewDomain(string section, string sectionType, string sectionXml, out string folder) {
            // The "N" format gives 32 hex digits with no dashes, so each domain gets its own
            // folder with a name that is safe to use in a path.
            folder = Path.Combine(Path.GetTempPath(), "obmetro-domain-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string config = Path.Combine(folder, "domain.config");
            // The section name and type are pasted in without escaping, so they must not contain
            // quotes. Every "$DIR" in sectionXml becomes the folder's full path, so
            // LogFile="$DIR/trace.log" puts the log inside this folder.
            File.WriteAllText(config, "<?xml version=\"1.0\"?><configuration><configSections>" +
                "<section name=\"" + section + "\" type=\"" + sectionType + "\"/></configSections>" +
                sectionXml.Replace("$DIR", folder) + "</configuration>");
            // ApplicationBase stays the test directory so the new domain can load the tracing and
            // test assemblies; only the configuration file changes.
            AppDomain domain = AppDomain.CreateDomain("test", null, new AppDomainSetup {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            domain.SetData("dir", folder);
            return domain;
        }

        /// <summary>
        /// Builds the dated file name the tests expect from a rolling log: Today("trace") gives
        /// "trace." plus the current local date as yyyy-MM-dd plus ".log".
        /// </summary>
        static string Today(string name) {
            return name + "." + DateTime.Now.ToString("yyyy-MM-dd") + ".log";
        }

        /// <summary>
        /// The two classes differ only in name and message. With DoNotLogClasses="Quiet" and
        /// ForcedLogClasses="LoudQuiet", the first test expects "forced 1" in the file and no
        /// "excluded 2".
        /// </summary>
        public class LoudQuiet { public static void Say() { OBMETRO.Tracing.Tracing.Trace(TraceLevel.Error, "forced {0}", 1); } }
        public class SoftQuiet { public static void Say() { OBMETRO.Tracing.Tracing.Trace(TraceLevel.Error, "excluded {0}", 2); } }

        static void WriteFiles() {
            // The thread name is what the first test looks for as "worker(" in each line and in
            // the "CARD_worker" special folder. Join makes the writes finish before the domain is
            // unloaded.
            Thread worker = new Thread(WriteFilesOnWorker) { Name = "worker" };
            worker.Start();
            worker.Join();
        }

        static void WriteFilesOnWorker() {
            // Under TraceLevel verbose the test expects the Verbose and Pass lines and not the
            // Method line. Stop comes last, on the same thread, after every write.
            OBMETRO.Tracing.Tracing.Trace(TraceLevel.Verbose, "verbose {0}", "kept");
            OBMETRO.Tracing.Tracing.Trace(TraceLevel.Method, "method dropped");
            OBMETRO.Tracing.Tracing.Trace(TraceLevel.Pass, "pass kept");
            LoudQuiet.Say();
            SoftQuiet.Say();
            OBMETRO.Tracing.Tracing.TraceLog("logged {0}", 3);
            OBMETRO.Tracing.Tracing.TraceSpecial("CARD", "special {0}", 4);
            OBMETRO.Tracing.Tracing.Stop();
        }

        [Fact]
        public void TraceLogAndSpecialGoToTheirFilesAsTheConfigSays() {
            string dir = RunInDomain("<TraceConfig WriteLogToFile=\"true\" WriteTraceToFile=\"true\" WriteSpecialToFile=\"true\" " +
                "LogFile=\"$DIR/trace.log\" TraceLevel=\"verbose\" DoNotLogClasses=\"Quiet\" ForcedLogClasses=\"LoudQuiet\" ThreadsInFiles=\"true\"/>",
                WriteFiles);
            string[] lines = File.ReadAllLines(Path.Combine(dir, Today("trace")));
            // The expected line carries the thread, the full class name and the method, then the
            // level name and the formatted text in brackets.
            Assert.Contains(lines, l => l.Contains("worker(") && l.Contains("[OBMETRO.Tests.Tracing.TracingTests] [WriteFilesOnWorker]") && l.Contains("Verbose [verbose kept]"));
            Assert.Contains(lines, l => l.Contains("Pass [pass kept]"));
            Assert.Contains(lines, l => l.Contains("TracingTests+LoudQuiet] [Say]") && l.Contains("[forced 1]"));
            Assert.DoesNotContain(lines, l => l.Contains("method dropped") || l.Contains("excluded 2"));
            Assert.Contains(lines, l => l.EndsWith("[logged 3]"));
            // Special entries are expected in a subfolder named from the special tag and the
            // thread name, not next to the main file.
            string special = File.ReadAllText(Path.Combine(dir, "CARD_worker", Today("trace")));
            Assert.Contains("[special 4]", special);
        }

        static void StartWrites() {
            OBMETRO.Tracing.Tracing.Start();
            OBMETRO.Tracing.Tracing.Trace(TraceLevel.Error, "written by the writer thread");
            string file = Path.Combine((string)AppDomain.CurrentDomain.GetData("dir"), Today("trace"));
            // Tries up to 50 times, 100 ms apart, so about five seconds, because the file is
            // expected to appear only after the writer thread runs. The text goes out through the
            // "written" slot, or an empty string if the file never appeared.
            for (int i = 0; i < 50 && !File.Exists(file); i++) Thread.Sleep(100);
            AppDomain.CurrentDomain.SetData("written", File.Exists(file) ? File.ReadAllText(file) : "");
            OBMETRO.Tracing.Tracing.Stop();
        }

        [Fact]
        public void StartRunsTheWriterAndAMissingLevelTurnsTraceOff() {
            string dir = RunInDomain("<TraceConfig WriteTraceToFile=\"true\" LogFile=\"$DIR/trace.log\" TraceLevel=\"error\"/>", StartWrites);
            Assert.Contains("written by the writer thread", File.ReadAllText(Path.Combine(dir, Today("trace"))));
            // This config has no TraceLevel. With RollingFile false the plain trace.log name would
            // be used, so its absence shows nothing was written.
            dir = RunInDomain("<TraceConfig WriteTraceToFile=\"true\" LogFile=\"$DIR/trace.log\" RollingFile=\"false\"/>", WriteFiles);
            Assert.False(File.Exists(Path.Combine(dir, "trace.log")));
        }

        static void SendToQueue() {
            OBMETRO.Tracing.Tracing.Trace(TraceLevel.Error, "to the queue {0}", 5);
            OBMETRO.Tracing.Tracing.TraceSpecial("CARD", "special to the queue");
        }

        [Fact]
        public void WriteToQueuesSendsEachEntryToTheQueue() {
            // A new queue name on every run keeps messages from earlier runs from being received
            // here.
            string queueName = "MibeVelTest" + Guid.NewGuid().ToString("N");
            RunInDomain("<TraceConfig WriteToQueues=\"true\" LogFile=\"$DIR/trace.log\" TraceLevel=\"error\" QueueName=\"" + queueName + "\"/>", SendToQueue);
            // Each Receive waits up to five seconds and throws if nothing arrives, which fails the
            // test. The test expects the messages in the order they were sent.
            using (MessageQueue queue = new MessageQueue(@".\" + queueName, QueueAccessMode.Receive)) {
                queue.Formatter = new XmlMessageFormatter(new[] { typeof(string) });
                string first = (string)queue.Receive(TimeSpan.FromSeconds(5)).Body;
                string second = (string)queue.Receive(TimeSpan.FromSeconds(5)).Body;
                Assert.Contains("<level>Error</level>", first);
                Assert.Contains("<text>to the queue 5</text>", first);
                Assert.Contains("<method>SendToQueue</method>", first);
                Assert.Contains("<special>CARD</special>", second);
            }
        }

        static void TraceAtStation() {
            OBMETRO.Tracing.Tracing.Trace(TraceLevel.Error, "at a station {0}", 7);
            OBMETRO.Tracing.Tracing.Stop();
        }

        [Fact]
        public void AStationIdThatIsNoGuidAndALogFileWithNoFolderStillTrace() {
            // LogFile has no folder, so the file is expected relative to the current directory,
            // which is where the test reads it and then deletes it.
            string queueName = "MibeVelTest" + Guid.NewGuid().ToString("N"), file = "obmetro-" + queueName + ".log";
            // The value is set under HKCU before the domain starts, and it is deleted in finally
            // so a failed run does not pass it on to other tests.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Reference Point\SmartcardClient")) {
                key.SetValue("StationID", "station 9");
                key.Flush();   // for the new AppDomain to read
                try {
                    RunInDomain("<TraceConfig WriteToQueues=\"true\" WriteTraceToFile=\"true\" LogFile=\"" + file + "\" TraceLevel=\"error\" QueueName=\"" + queueName + "\"/>", TraceAtStation);
                } finally {
                    key.DeleteValue("StationID");
                }
            }
            Assert.Contains("[at a station 7]", File.ReadAllText(Today(Path.GetFileNameWithoutExtension(file))));
            File.Delete(Today(Path.GetFileNameWithoutExtension(file)));
            using (MessageQueue queue = new MessageQueue(@".\" + queueName, QueueAccessMode.Receive)) {
                queue.Formatter = new XmlMessageFormatter(new[] { typeof(string) });
                Assert.Contains("<text>at a station 7</text>", (string)queue.Receive(TimeSpan.FromSeconds(5)).Body);
            }
        }

        static void InstallAndLog() {
            new Installer().Install(new Hashtable());
            OBMETRO.Tracing.Tracing.TraceLog("to the event log {0}", 6);
        }

        static void Uninstall() {
            new Installer().Uninstall(new Hashtable());
        }

        [Fact]
        public void TheInstallerRegistersTheSourceAndTraceLogWritesToTheEventLogUntilUninstalled() {
            // The first eight hex digits name a new event log, and the source name builds on them,
            // so runs do not clash.
            string log = Guid.NewGuid().ToString("N").Substring(0, 8), source = "OBMETROTest" + log;
            string config = "<TraceConfig LogFile=\"$DIR/trace.log\" EventLogSource=\"" + source + "\" EventLogName=\"" + log + "\"/>";
            // Install runs inside the domain so the installer reads the source and log names from
            // this config.
            RunInDomain(config, InstallAndLog);
            Assert.True(EventLog.SourceExists(source));
            Assert.Contains(new EventLog(log).Entries.Cast<EventLogEntry>(), e => e.Message.Contains("[to the event log 6]"));
            // The same config is used again so Uninstall removes the same source that Install
            // registered.
            RunInDomain(config, Uninstall);
            Assert.False(EventLog.SourceExists(source));
        }
    }
}
