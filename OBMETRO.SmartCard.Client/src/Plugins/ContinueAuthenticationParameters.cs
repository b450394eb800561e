using System.Linq;

namespace OBMETRO.SmartCard.Client.Plugins
{
    /// <summary>
    /// Request for completing authentication. It carries the SignInId, the serial number and the
    /// app code that authenticates that SignInId.
    /// </summary>
    public class ContinueAuthenticationParameters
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
        /// Gets or sets the App authentication code, used for authenticating the SignInId for this authentication process from the Remote system.
        /// </summary>
        /// <value>
        /// The app authentication code.
        /// </value>
        public int AppAuthenticationCode { get; set; }
    }
}
