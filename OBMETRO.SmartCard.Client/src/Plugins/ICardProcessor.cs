namespace OBMETRO.SmartCard.Client.Plugins
{
    #region Enums
    #endregion
    #region Card Processors
    #region Interfaces
    #region Plugins
    
    #endregion
    #region Services
    #endregion
    #endregion
    #region Implementations
    #region Plugins
    
    #endregion
    #region Services
    
    #endregion
    #endregion
    #endregion
    #region Payload
    #region Card
    #region Device Services
    #region Service Transition
    
    #endregion
    #endregion
    #region Online Services
    #region Service Transition
    #endregion
    #endregion
    #region Service Settings
    #endregion
    #region Service Change Skin
    #endregion
    #endregion
    #region Card Processors
    #endregion
    #region Printer Services
    
    #endregion
    #endregion
}
