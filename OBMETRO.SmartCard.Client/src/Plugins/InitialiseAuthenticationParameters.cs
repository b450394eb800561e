using System.Linq;

namespace OBMETRO.SmartCard.Client.Plugins
{
    /// <summary>
    /// Class contains Authentication details for initialising the authentication process.
    /// </summary>
    public class InitialiseAuthenticationParameters
    {
        /// <summary>
        /// Gets or sets the QR Code - This is the SignInId from the local or from the remote server.
        /// </summary>
        public string QRCode { get; set; }

        /// <summary>
        /// Gets or sets the Serial Number.
        /// </summary>
        public string SerialNumber { get; set; }
    }
}
