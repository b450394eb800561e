using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.Configuration.Install;
using System.Diagnostics;

namespace OBMETRO.Tracing {
    [RunInstaller(true)]
    public class Installer : System.Configuration.Install.Installer {
        private EventLogInstaller _installer;

        /// <summary>
        /// Reads TraceConfig from the configuration of the process running the installer. Without
        /// that section no event log source is registered.
        /// </summary>
        public Installer() {
            //Call the installer and uninstall routines.
            Config config = (Config)ConfigurationManager.GetSection("TraceConfig");
            if (config != null) {
                _installer = new EventLogInstaller();
                _installer.Source = config.EventLogSource;
                _installer.Log = config.EventLogName;
                Installers.Add(_installer);
            }
        }
        /// <summary>
        /// Mono's EventLogInstaller neither creates nor deletes the source, so it is created here
        /// when the nested installers left it missing, and deleted on uninstall when they left it.
        /// </summary>
        public override void Install(IDictionary stateSaver) {
            base.Install(stateSaver);
            if (_installer != null && !EventLog.SourceExists(_installer.Source))
                EventLog.CreateEventSource(_installer.Source, _installer.Log);
        }
        public override void Uninstall(IDictionary savedState) {
            base.Uninstall(savedState);
            if (_installer != null && EventLog.SourceExists(_installer.Source))
                EventLog.DeleteEventSource(_installer.Source);
        }
        #region Make this a real program 
        /// <summary>
        /// An empty entry point lets the assembly build as an executable for install tools.
        /// </summary>
        public static void Main() {
        }
        #endregion
    }
}
