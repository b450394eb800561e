using System;
using System.Collections.Generic;
using System.Configuration;

namespace OBMETRO.Tracing {
    /// <summary>
    /// Create a section Config for the file app.config. Not an override.
    /// </summary>
    public class Config : ConfigurationSection {
        /// <summary>
        /// The configuration system needs a parameterless constructor to build the section. Tracing
        /// also uses it to supply defaults when the section is missing.
        /// </summary>
        public Config() { }
        /// <summary>
        /// Writes all log entries to a StreamWriter based log file. This could be slower.
        /// This would never be used in production.
        /// </summary>
        [ConfigurationProperty("WriteLogToFile", DefaultValue = false, IsRequired = false)]
        public bool WriteLogToFile {
            get {
                return (bool)this["WriteLogToFile"];
            }
            set {
                this["WriteLogToFile"] = value;
            }
        }
        /// <summary>
        /// Writes trace messages to the log file. Useful for debugging.
        /// </summary>
        [ConfigurationProperty("WriteTraceToFile", DefaultValue = false, IsRequired = false)]
        public bool WriteTraceToFile {
            get {
                return (bool)this["WriteTraceToFile"];
            }
            set {
                this["WriteTraceToFile"] = value;
            }
        }
        /// <summary>
        /// Writes 'special' messages to the special folder.
        /// </summary>
        [ConfigurationProperty("WriteSpecialToFile", DefaultValue = false, IsRequired = false)]
        public bool WriteSpecialToFile {
            get {
                return (bool)this["WriteSpecialToFile"];
            }
            set {
                this["WriteSpecialToFile"] = value;
            }
        }
        /// <summary>
        /// Where is the log to go.
        /// </summary>
        [ConfigurationProperty("LogFile", IsRequired = false)]
        public string LogFile {
            get {
                return (string)this["LogFile"];
            }
            set {
                this["LogFile"] = value;
            }
        }
        /// <summary>
        /// Start a new dated file each day.
        /// </summary>
        [ConfigurationProperty("RollingFile", DefaultValue=true, IsRequired = false)]
        public bool RollingFile {
            get {
                return (bool)this["RollingFile"];
            }
            set {
                this["RollingFile"] = value;
            }
        }
        /// <summary>
        /// The EventLog source; log entries also go there when the source exists.
        /// </summary>
        [ConfigurationProperty("EventLogSource", DefaultValue = @"OBMETRO", IsRequired = false)]
        public string EventLogSource {
            get {
                return (string)this["EventLogSource"];
            }
            set {
                this["EventLogSource"] = value;
            }
        }
        /// <summary>
        /// The EventLog that log entries are written to.
        /// </summary>
        [ConfigurationProperty("EventLogName", DefaultValue = @"ApplicationLog", IsRequired = false)]
        public string EventLogName {
            get {
                return (string)this["EventLogName"];
            }
            set {
                this["EventLogName"] = value;
            }
        }
        /// <summary>
        /// This data is copied to the Level Value.
        /// </summary>
        [ConfigurationProperty("TraceLevel", DefaultValue="off", IsRequired = false)]
        public string TLevel {
            get {
                return (string)this["TraceLevel"];
            }
            set {
                this["TraceLevel"] = value;
            }
        }
        /// <summary>
        /// Only trace to classes that are not in this space.
        /// </summary>
        [ConfigurationProperty("DoNotLogClasses", DefaultValue = "", IsRequired = false)]
        public string DoNotLogClasses
        {
            get
            {
                return (string)this["DoNotLogClasses"];
            }
            set
            {
                this["DoNotLogClasses"] = value;
            }
        }
        /// <summary>
        /// Log these classes anyway, they might need to know what is going on!
        /// </summary>
        [ConfigurationProperty("ForcedLogClasses", DefaultValue = "", IsRequired = false)]
        public string ForcedLogClasses
        {
            get
            {
                return (string)this["ForcedLogClasses"];
            }
            set
            {
                this["ForcedLogClasses"] = value;
            }
        }
        /// <summary>
        /// Should we show the class in the text sent to the log.
        /// </summary>
        [ConfigurationProperty("ShowClassName", DefaultValue = true, IsRequired = false)]
        public bool ShowClassName
        {
            get
            {
                return (bool)this["ShowClassName"];
            }
            set
            {
                this["ShowClassName"] = value;
            }
        }
        /// <summary>
        /// Should we show the calling method name in the text sent to the log.
        /// </summary>
        [ConfigurationProperty("ShowMethodName", DefaultValue = true, IsRequired = false)]
        public bool ShowMethodName
        {
            get
            {
                return (bool)this["ShowMethodName"];
            }
            set
            {
                this["ShowMethodName"] = value;
            }
        }
        /// <summary>
        /// The maximum size of the log file.
        /// </summary>
        [ConfigurationProperty("MaxFileSize", DefaultValue = "0", IsRequired = false)]
        public string MaxFileSize
        {
            get
            {
                return (string)this["MaxFileSize"];
            }
            set
            {
                this["MaxFileSize"] = value;
            }
        }
        /// <summary>
        /// The name of the main queue.
        /// </summary>
        [ConfigurationProperty("QueueName", DefaultValue = "MibeVel", IsRequired = false)]
        public string QueueName
        {
            get
            {
                return (string)this["QueueName"];
            }
            set
            {
                this["QueueName"] = value;
            }
        }
        /// <summary>
        /// The server .
        /// </summary>
        [ConfigurationProperty("QueueServer", DefaultValue = ".", IsRequired = false)]
        public string QueueServer
        {
            get
            {
                return (string)this["QueueServer"];
            }
            set
            {
                this["QueueServer"] = value;
            }
        }
        /// <summary>
        /// Should we send the data to the Queue.
        /// </summary>
        [ConfigurationProperty("WriteToQueues", DefaultValue = false, IsRequired = false)]
        public bool WriteToQueues
        {
            get
            {
                return (bool)this["WriteToQueues"];
            }
            set
            {
                this["WriteToQueues"] = value;
            }
        }
        /// <summary>
        /// Should we add the thread name to the special file names.
        /// </summary>
        [ConfigurationProperty("ThreadsInFiles", DefaultValue = false, IsRequired = false)]
        public bool ThreadsInFiles
        {
            get
            {
                return (bool)this["ThreadsInFiles"];
            }
            set
            {
                this["ThreadsInFiles"] = value;
            }
        }
        /// <summary>
        /// Matching ignores case and surrounding spaces. Null, empty or unknown text maps to Off,
        /// so a misspelt level turns tracing off without warning. Higher enum values are more
        /// severe.
        /// </summary>
        public TraceLevel Level {
            get {
                string val = this.TLevel;
                if (!string.IsNullOrEmpty(val)) {
                    switch (val.Trim().ToLower()) {
                        case "error": return TraceLevel.Error;
                        case "info": return TraceLevel.Info;
                        case "verbose": return TraceLevel.Verbose;
                        case "off": return TraceLevel.Off;
                        case "critical": return TraceLevel.Critical;
                        case "all": return TraceLevel.All;
                    }
                }
                return TraceLevel.Off;
            }
        }
    }
}
