using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Messaging;
using System.Configuration.Install;
using System.Configuration;
using System.Threading;
using System.ComponentModel;
using System.Xml;
using Microsoft.Win32;

namespace OBMETRO.Tracing {
    #region TraceLevel
    [Description("The level of Tracing that is required.")]
    public enum TraceLevel {
        [Description("Turns off all output.")]
        Off = 12,
        [Description("Turns on critical output.")]
        Critical = 10,
        [Description("Turns on error output.")]
        Error = 8,
        [Description("Turns on informational level output.")]
        Info = 6,
        [Description("Turns on verbose output.")]
        Verbose = 4,
        [Description("Turns on all output.")]
        All = 2,
        [Description("Method entry and exit, below verbose.")]
        Method = 3,
        [Description("Debugging output, between verbose and informational.")]
        Debug = 5,
        [Description("Passed checks, between informational and error.")]
        Pass = 7
    }
    #endregion
    public static class Tracing {
        #region Config Settings
        /// <summary>
        /// Read data from the config file and load in.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private static void LoadConfigSettings() {
            // A thread that waited here while another loaded has nothing left to do.
            if (_configLoaded) return;
            //Try to read the config file.
            try {
                _config = (Config)ConfigurationManager.GetSection("TraceConfig");
                if (_config != null) {
                    //Create the eventlog for writing to that event log
                    try {
                        if (EventLog.SourceExists(_config.EventLogSource)) {
                            _evLog = new EventLog(_config.EventLogName);
                            _evLog.Source = _config.EventLogSource;
                        }
                    }
                    catch { }
                    _excluded.AddRange(_config.DoNotLogClasses.Split(';'));
                    _included.AddRange(_config.ForcedLogClasses.Split(';'));
                    if (_config.WriteToQueues) {
                        //Send a message to the queue saying that this app needs the queue
                        //This would use some Management queue
                        SendManagementMessage(_config.QueueName, "add");
                        _mq = new MessageQueue(_config.QueueServer + "\\" + _config.QueueName, QueueAccessMode.Send);
                    }
                    // Must be last so that settings are saved.
                    _emptyConfig = false;
                    _configLoaded = true;
                } else //Not used if config data is missing or just unreadable.
                    _config = new Config();
            }
            catch {
                _config = new Config();
            }
        }
        #endregion
        #region Read Stack
        /// <summary>
        /// Read from the Trace the correct class name
        /// </summary>
        private static string CallingClassName {
            get {
                StackTrace s = new StackTrace();
                int i = 0;
                string className = s.GetFrame(i).GetMethod().ReflectedType.FullName;
                do {
                    i++;
                    className = s.GetFrame(i).GetMethod().ReflectedType.FullName;
                } while (className.Equals(s.GetFrame(0).GetMethod().ReflectedType.FullName, StringComparison.OrdinalIgnoreCase));
                return className;
            }
        }
        /// <summary>
        /// Read from the Trace the correct method name.
        /// </summary>
        private static string CallingMethodName {
            get {
                StackTrace s = new StackTrace();
                int i = 0;
                string className = s.GetFrame(i).GetMethod().ReflectedType.FullName;
                string methodName = string.Empty;
                do {
                    i++;
                    className = s.GetFrame(i).GetMethod().ReflectedType.FullName;
                    methodName = s.GetFrame(i).GetMethod().Name;
                }
                while (className.Equals(s.GetFrame(0).GetMethod().ReflectedType.FullName, StringComparison.OrdinalIgnoreCase));
                return methodName;
            }
        }
        #endregion //Read the stack
        #region File Name
        private static string FileName {
            get {
                if (_emptyConfig) return string.Empty;
                // A file name with no folder is in the current folder.
                if (string.IsNullOrEmpty(_file)) _file = Path.GetFullPath(_config.LogFile);
                //If we have a changed day, recreate the filename.
                if (_config.RollingFile && (_when.Date != DateTime.Now.Date)) {
                    string sourceFile = Path.GetFullPath(_config.LogFile);
                    _file = string.Format("{0}{1}{2}.{3}{4}",
                        Path.GetDirectoryName(sourceFile),
                        Path.DirectorySeparatorChar,
                        Path.GetFileNameWithoutExtension(sourceFile),
                        DateTime.Now.ToString("yyyy-MM-dd"),
                        Path.GetExtension(sourceFile));
                }
                return _file;
            }
        }
        #endregion //Local file name
        #region Thread Code that writes to the file.
        private static void QueueThreadContinue() {
            while (true) {
                if (!_emptyConfig) {
                    if (_q.Count > 0) WriteQ();
                    if (_specialQ.Count > 0) WriteSpecialQ();
                }
                Thread.Sleep(1000);
            }
        }
        private static void WriteQ() {
            try {
                StreamWriter writer;
                string line;
                if (!_emptyConfig) {
                    if (!Directory.Exists(Path.GetDirectoryName(FileName)))
                        Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                    if (File.Exists(FileName))
                        writer = File.AppendText(FileName);
                    else
                        writer = File.CreateText(FileName);
                    try {
                        while (_q.Count > 0) {
                            lock (_q) {
                                line = _q.Dequeue();
                            }
                            writer.WriteLine(line);
                        }
                        writer.Flush();
                    } finally {
                        writer.Close();
                    }
                }
                GC.Collect();
            }
            catch { }
        }
        private static void WriteSpecialQ() {
            StringString entry;
            string specialFile;
            StreamWriter writer;
            while (_specialQ.Count > 0) {
                try {
                    lock (_specialQ) {
                        entry = _specialQ.Dequeue();
                    }
                    if (!_emptyConfig && !string.IsNullOrEmpty(entry.Key) && !string.IsNullOrEmpty(entry.Value)) {
                        specialFile = string.Format("{0}{1}{2}{1}{3}",
                            Path.GetDirectoryName(FileName),
                            Path.DirectorySeparatorChar,
                            entry.Key,
                            Path.GetFileName(FileName));
                        if (File.Exists(specialFile))
                            writer = File.AppendText(specialFile);
                        else {
                            if (!Directory.Exists(Path.GetDirectoryName(specialFile)))
                                Directory.CreateDirectory(Path.GetDirectoryName(specialFile));
                            writer = File.CreateText(specialFile);
                        }
                        try {
                            writer.WriteLine(entry.Value);
                            writer.Flush();
                        } finally {
                            writer.Close();
                        }
                    }
                    GC.Collect();
                }
                catch { }
            }
        }
        #endregion
        #region MSMQ List
        private static bool SendMessage(string fileName, string message) {
            StringBuilder s;
            if (_mq != null) {
                lock (_mq) {
                    try {
                        s = new StringBuilder();
                        s.AppendFormat("<message><machine>{2}</machine><filename>{0}</filename><text>{1}</text>", Escape(fileName), Escape(message), Escape(Environment.MachineName));
                        if (!_stationID.Equals(Guid.Empty)) s.AppendFormat("<station>{0}</station>", _stationID.ToString());
                        s.Append("</message>");
                        _mq.Send(s.ToString());
                        return true;
                    }
                    catch {
                        return false;
                    }
                }
            }
            return false;
        }
        private static bool SendMessage(string fileName, string message, TraceLevel level) {
            StringBuilder s;
            if (_mq != null) {
                lock (_mq) {
                    try {
                        s = new StringBuilder();
                        s.AppendFormat("<message><machine>{2}</machine><level>{3}</level><filename>{0}</filename><text>{1}</text>", Escape(fileName), Escape(message), Escape(Environment.MachineName), Escape(level.ToString()));
                        if (!_stationID.Equals(Guid.Empty)) s.AppendFormat("<station>{0}</station>", _stationID.ToString());
                        s.Append("</message>");
                        _mq.Send(s.ToString());
                        return true;
                    }
                    catch {
                        return false;
                    }
                }
            }
            return false;
        }
        private static bool SendMessage(Message message) {
            if (_mq != null) {
                lock (_mq) {
                    try {
                        _mq.Send(message.ToXml());
                        return true;
                    }
                    catch {
                        return false;
                    }
                }
            }
            return false;
        }
        private static void SendManagementMessage(string queueName, string action) {
            MessageQueue q = new MessageQueue(_config.QueueServer + "\\" + MANAGEMENT_QUEUE, QueueAccessMode.Send);
            if (q != null) {
                lock (q) {
                    try {
                        q.Send(string.Format("<message><queue>{0}</queue><action>{1}</action></message>",
                            Escape(queueName), Escape(action)));
                    }
                    catch { }
                }
            }
        }
        public static readonly string MANAGEMENT_QUEUE = "MibeVelManagement";
        #endregion
        #region XML
        private static XmlDocument _escapeDocument = new XmlDocument();
        private static XmlElement _escapeElement = null;
        internal static string Escape(string toEscape) {
            lock (_escapeDocument) {
                if (_escapeElement == null)
                    _escapeElement = _escapeDocument.CreateElement("xl");
                lock (_escapeElement) {
                    _escapeElement.InnerText = toEscape;
                    return _escapeElement.InnerXml;
                }
            }
        }
        #endregion

        #region Start/Stop
        [Description("Starts writing log data to the file. This may push a lot of information in to the file as it empties its queue.")]
        public static void Start() {
            if (!_configLoaded)
                LoadConfigSettings();
            if (_emptyConfig) return;
            //Defaults to off.
            if (_config.WriteLogToFile || _config.WriteSpecialToFile || _config.WriteTraceToFile) {
                // A writer from an earlier Start stops, so one writer empties the queue.
                if (_qThread != null) _qThread.Abort();
                _qThread = new Thread(new ThreadStart(QueueThreadContinue));
                _qThread.IsBackground = true;
                _qThread.Name = "OBMETRO Tracing Writer";
                _qThread.Priority = ThreadPriority.BelowNormal;
                RegisterThread(_qThread);
                _qThread.Start();
            }
        }
        [Description("Stops writing log data to the file. This is restartable.")]
        public static void Stop() {
            if (_qThread != null) {
                _qThread.Abort();
            }
            if (_q.Count > 0) WriteQ();
            if (_specialQ.Count > 0) WriteSpecialQ();
        }
        #endregion

        #region Write to Trace.
        [Description("Trace some data out, but only at the required level.")]
        public static bool Trace(TraceLevel level, string text, params object[] parameters) {
            bool result = false;
            string outText;
            if (!_configLoaded)
                LoadConfigSettings();
            if (_config == null) return false;
            if (_emptyConfig) return false;
            if (LogLevel == TraceLevel.Off) return true;
            if (ShouldWeLog(Tracing.CallingClassName)) {
                if ((level > TraceLevel.Info) || (level >= LogLevel)) {
                    outText = string.Empty;
                    if (_config.ShowClassName)
                        outText = outText + "[" + Tracing.CallingClassName + "] ";
                    if (_config.ShowMethodName)
                        outText = outText + "[" + Tracing.CallingMethodName + "] ";
                    //Time Thread ID (Thread Name) [Class] [Method] -- Level
                    outText = string.Format("{0} {1}({2}) {3} {4} [{5}]",
                        DateTime.Now.ToString("HH:mm:ss.ffff"),
                        Thread.CurrentThread.Name,
                        Thread.CurrentThread.ManagedThreadId.ToString(),
                        outText,
                        level.ToString(),
                        string.Format(text, parameters));
                    System.Diagnostics.Trace.WriteLine(outText);
                    if (_config.WriteToQueues) {
                        result = SendMessage(new Message(FileName, string.Format(text, parameters), level, Tracing.CallingClassName, Tracing.CallingMethodName, Thread.CurrentThread));
                    }
                    if (_config.WriteTraceToFile) {
                        //Enqueue if we can.
                        lock (_q) {
                            try {
                                _q.Enqueue(outText);
                                result = true;
                            } catch { }
                        }
                    }
                }
            }
            return result;
        }
        [Description("Trace some data at the Info level.")]
        public static bool Trace(string text, params object[] parameters) {
            return Trace(TraceLevel.Info, text, parameters);
        }
        #endregion
        #region Write to Log File
        [Description("Trace some data to the a log file.")]
        public static bool TraceLog(string text, params object[] parameters) {
            bool result = false;
            string outText;
            if (!_configLoaded)
                LoadConfigSettings();
            if (_config == null) return false;
            if (_emptyConfig) return false;
            if (ShouldWeLog(Tracing.CallingClassName)) {
                outText = string.Empty;
                if (_config.ShowClassName)
                    outText = outText + "[" + Tracing.CallingClassName + "] ";
                if (_config.ShowMethodName)
                    outText = outText + "[" + Tracing.CallingMethodName + "] ";
                //Time Thread ID (Thread Name) [Class] [Method] -- Level
                outText = string.Format("{0} {1}({2}) {3} [{4}]",
                    DateTime.Now.ToString("HH:mm:ss.ffff"),
                    Thread.CurrentThread.Name,
                    Thread.CurrentThread.ManagedThreadId.ToString(),
                    outText,
                    string.Format(text, parameters));
                if (_config.WriteToQueues) {
                    result = SendMessage(new Message(FileName, string.Format(text, parameters), Tracing.CallingClassName, Tracing.CallingMethodName, Thread.CurrentThread, "EVENTLOG"));
                }
                if (_config.WriteLogToFile) {
                    //Enqueue if we can.
                    lock (_q) {
                        try {
                            _q.Enqueue(outText);
                            result = true;
                        }
                        catch { }
                    }
                }
                if (_evLog != null) {
                    try {
                        _evLog.WriteEntry(outText);
                        result = true;
                    }
                    catch { }
                }
            }
            return result;
        }
        #endregion
        #region Write to a special area
        [Description("Writes data to a special dir based on the key and the LogFile")]
        public static bool TraceSpecial(string key, string text, params object[] parameters) {
            bool result = false;
            string outText;
            string logFileName;
            if (!_configLoaded)
                LoadConfigSettings();
            if (_config == null) return false;
            if (_emptyConfig) return false;
            if (ShouldWeLog(Tracing.CallingClassName)) {
                if (_config.WriteToQueues) {
                    result = SendMessage(new Message(FileName, string.Format(text, parameters), Tracing.CallingClassName, Tracing.CallingMethodName, Thread.CurrentThread, key));
                }
                if (_config.WriteSpecialToFile) {
                    outText = string.Empty;
                    if (_config.ShowClassName)
                        outText = outText + "[" + Tracing.CallingClassName + "] ";
                    if (_config.ShowMethodName)
                        outText = outText + "[" + Tracing.CallingMethodName + "] ";
                    //Time Thread ID (Thread Name) [Class] [Method] -- Level
                    outText = string.Format("{0} {1}({2}) {3} [{4}]",
                        DateTime.Now.ToString("HH:mm:ss.ffff"),
                        Thread.CurrentThread.Name,
                        Thread.CurrentThread.ManagedThreadId.ToString(),
                        outText,
                        string.Format(text, parameters));
                    logFileName = key + (_config.ThreadsInFiles ? "_" + Thread.CurrentThread.Name : "");
                    lock (_specialQ) {
                        try {
                            _specialQ.Enqueue(new StringString(logFileName, outText));
                            result = true;
                        }
                        catch { }
                    }
                }
            }
            return result;
        }
        #endregion
        #region Utilities
        private static bool ShouldWeLog(string className) {
            if (_emptyConfig) return false;
            if (_excluded.Count == 0) return true;
            //Forced classes win over excluded ones.
            foreach (string included in _included) {
                if (!string.IsNullOrEmpty(included) && !string.IsNullOrEmpty(included.Trim()) && className.EndsWith(included.Trim()))
                    return true;
            }
            foreach (string excluded in _excluded) {
                if (!string.IsNullOrEmpty(excluded) && !string.IsNullOrEmpty(excluded.Trim()) && className.EndsWith(excluded.Trim()))
                    return false;
            }
            return true;
        }
        private static Guid ReadStationID() {
            string stationID;
            RegistryKey currentUser, key;
            stationID = Guid.Empty.ToString();
            try {
                currentUser = Registry.CurrentUser;
                key = currentUser.OpenSubKey(@"Software\Reference Point\SmartcardClient", false);
                if (key != null)
                    stationID = (string)key.GetValue("StationID", Guid.Empty.ToString());
                key.Close();
            }
            catch (Exception) { }
            Guid id;
            return Guid.TryParse(stationID, out id) ? id : Guid.Empty;
        }
        public static List<System.Threading.Thread> RegisteredThreads {
            get {
                return Tracing._threadList;
            }
        }
        public static void RegisterThread(Thread thread) {
            lock (_threadList) _threadList.Add(thread);
        }
        [Description("Determine what Trace level is defined in the config file.")]
        public static TraceLevel LogLevel {
            get {
                return _config.Level;
            }
        }
        [Description("Determine if we are compiled as debug.")]
        public static bool IsDebug() {
            #if DEBUG
            return true;
            #else
            return false;
            #endif
        }
        #endregion
        #region Local Storage
        private static bool _configLoaded=false;
        private static bool _emptyConfig=true;
        private static Thread _qThread = null;
        private static Config _config = null;
        private static EventLog _evLog = null;
        private static DateTime _when = DateTime.MinValue;
        private static string _file = string.Empty;
        private static Queue<string> _q = new Queue<string>();
        private static Queue<StringString> _specialQ = new Queue<StringString>();
        private static List<string> _excluded = new List<string>();
        private static List<string> _included = new List<string>();
        private static List<Thread> _threadList = new List<Thread>();
        private static MessageQueue _mq = null;
        private static Guid _stationID = ReadStationID();
        #endregion

    }
}
