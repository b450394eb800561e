using System.Linq;

namespace OBMETRO.SmartCard.Client.Plugins
{
    /// <summary>
    /// Request for a new token, sent for a SignInId, serial number and user name.
    /// </summary>
    public class GetNewTokenParameters
    {
        /// <summary>
        /// Gets or sets the QR Code - This is the SignInId from the local or from the remote server.
        /// </summary>
        public string QRCode { get; set; }

        /// <summary>
        /// Gets or sets the Serial Number.
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// User name associated with token
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Refresh token sent with the values above.
        /// </summary>
        public string RefreshToken { get; set; }
        
    }
}
