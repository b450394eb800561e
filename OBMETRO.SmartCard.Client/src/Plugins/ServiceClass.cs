using System;
using System.Windows.Forms;

namespace OBMETRO.SmartCard.Client.Plugins
{
    #region Enums
    /// <summary>
    /// The different ways the plugin can communicate with the firmware.
    /// </summary>
    public enum CommandType
    {
        /// <summary>
        /// Declaration order fixes the values, so only add members at the end.
        /// </summary>
        None,
        Card_Access,
        Message_Error,
        Abort_Processing,
        End_Conversation,
        Message_Info,
        Launch_URL,
        General,
        Print_Job_Ok,
        Get_Skin,
        /// <summary>
        /// The conversation with the card is over.
        /// </summary>
        Finished,
        /// <summary>
        /// The server sent a new skin.
        /// </summary>
        SkinChange
    }
    #endregion
    #region Interfaces
    /// <summary>
    /// Online service plugin that also shares the common plugin members.
    /// </summary>
    public interface IClientOnlineServiceBase : IClientPluginBase
    {
        #region Public Functions
        /// <summary>
        /// ReaderIDs and ReaderNames share indices, as in IClientOnlineBase.SetReaders.
        /// </summary>
        Guid[] ReaderIDs { get; set; }
        string[] ReaderNames { get; set; }
        DateTime ServerDateTime { get; set; }
        Skin CurrentSkin { get; set; }
        /// <summary>
        /// Starts the service with the settings in the startup payload.
        /// </summary>
        void Start(StartupPayload payload); 
        void ResetStation();

        /// <summary>
        /// Returns whether the offline state was reset.
        /// </summary>
        bool ResetOffline();
        #endregion
        #region Events
        /// <summary>
        /// Raised with a Boolean result to set the host's okay state.
        /// </summary>
        event EventHandler<BooleanEventArgs> SetOkay;
        #endregion
        #region Properties
        OnlineStatus Status { get; set; }
        /// <summary>
        /// Turns the trace on or off.
        /// </summary>
        bool Trace { get; set; }

        #endregion

        /// <summary>
        /// Modes the service supports; Mode holds the one in use.
        /// </summary>
        string[] AvailableModes { get; }
        string Mode { get; set; }
    }
    #endregion
}
