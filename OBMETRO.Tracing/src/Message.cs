/*
 * Carries one trace entry from Tracing.Trace, TraceLog or TraceSpecial to the message queue. The
 * constructor captures the text, level, caller and thread. ToXml renders these, plus machine and
 * station values read once per process, as one escaped XML element, and SendMessage passes that to
 * MessageQueue.Send. Optional elements appear only when their value is set, so a reader of the
 * queue must treat them as optional.
 */
using System;
using System.Text;
using System.Threading;
using System.Messaging;
using Microsoft.Win32;
namespace OBMETRO.Tracing {
    internal class Message {
        private string _fileName;
        private string _text;
        /// <summary>
        /// Set when the object is built, not when it is sent, so time spent before sending does not
        /// shift the recorded time.
        /// </summary>
        private DateTime _when = DateTime.Now;
        /// <summary>
        /// Stays Info when a constructor without a level is used, as TraceLog and TraceSpecial do.
        /// </summary>
        private TraceLevel _level = TraceLevel.Info;
        private static string _machineName = Environment.MachineName;
        /// <summary>
        /// Static, so the registry is read once per process; an unreadable or non-GUID value yields
        /// Guid.Empty, which drops the station element from every message.
        /// </summary>
        private static Guid _stationID = ReadStationID();
        private Thread _thread;
        /// <summary>
        /// TraceLog passes "EVENTLOG" here and TraceSpecial passes its key, so a queue reader can
        /// tell the entry kinds apart.
        /// </summary>
        private string _special=null;
        private string _callingClass=null;
        private string _callingMethod=null;
        #region Constructors
        public Message(string fileName, string text) {
            _fileName = fileName;
            _text = text;
        }
        public Message(string fileName, string text, TraceLevel level, string callingClassName, string callingMethodName, Thread thread) {
            _fileName = fileName;
            _text = text;
            _level = level;
            _callingClass = callingClassName;
            _callingMethod = callingMethodName;
            _thread = thread;
        }
        public Message(string fileName, string text, TraceLevel level, string callingClassName, string callingMethodName, Thread thread, string special) {
            _fileName = fileName;
            _text = text;
            _level = level;
            _callingClass = callingClassName;
            _callingMethod = callingMethodName;
            _thread = thread;
            _special = special;
        }
        public Message(string fileName, string text, string callingClassName, string callingMethodName, Thread thread, string special) {
            _fileName = fileName;
            _text = text;
            _callingClass = callingClassName;
            _callingMethod = callingMethodName;
            _thread = thread;
            _special = special;
        }
        #endregion //Constructors

        public string ToXml() {
            StringBuilder xmlString = new StringBuilder();
            xmlString.Append("<message>");
            xmlString.AppendFormat("<level>{0}</level>", Tracing.Escape(_level.ToString()));
            xmlString.AppendFormat("<filename>{0}</filename>", Tracing.Escape(_fileName));
            xmlString.AppendFormat("<text>{0}</text>", Tracing.Escape(_text));
            // Local time with four fraction-of-second digits, with a literal T between the date
            // and the time.
            xmlString.AppendFormat("<when>{0}</when>", Tracing.Escape(_when.ToString("yyyy-MM-ddTHH:mm:ss.ffff")));
            if (!_stationID.Equals(Guid.Empty)) xmlString.AppendFormat("<station>{0}</station>", _stationID.ToString());
            if (!string.IsNullOrEmpty(_machineName)) xmlString.AppendFormat("<machine>{0}</machine>", Tracing.Escape(_machineName));
            if (!string.IsNullOrEmpty(_special)) xmlString.AppendFormat("<special>{0}</special>", Tracing.Escape(_special));
            if (!string.IsNullOrEmpty(_callingClass)) xmlString.AppendFormat("<class>{0}</class>", Tracing.Escape(_callingClass));
            if (!string.IsNullOrEmpty(_callingMethod)) xmlString.AppendFormat("<method>{0}</method>", Tracing.Escape(_callingMethod));
            // The name and managed id are read from the stored Thread when ToXml runs, not when
            // the message was built.
            if (_thread != null) xmlString.AppendFormat("<threadname>{0}</threadname><threadid>{1}</threadid>", Tracing.Escape(_thread.Name), _thread.ManagedThreadId.ToString());
            xmlString.Append("</message>");
            return xmlString.ToString();
        }
        private static Guid ReadStationID()
        {
            string stationID;
            RegistryKey currentUser, key;
            // Starts from the empty-GUID text so that TryParse below always gets a parseable
            // string when nothing is read.
            stationID = Guid.Empty.ToString();
            try
            {
                currentUser = Registry.CurrentUser;
                key = currentUser.OpenSubKey(@"Software\Reference Point\SmartcardClient", false);
                if (key != null)
                    stationID = (string)key.GetValue("StationID", Guid.Empty.ToString());
                key.Close();
            }
            catch (Exception) { }
            Guid id;
            // Any exception above is swallowed and leaves the default text, so the method returns
            // Guid.Empty rather than throwing.
            return Guid.TryParse(stationID, out id) ? id : Guid.Empty;
        }
    }
}
