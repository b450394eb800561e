using System.Linq;

namespace OBMETRO.SmartCard.Client.Plugins
{
    /// <summary>
    /// Request to send an authentication code for a SignInId. SendByEmail and SendBySMS are
    /// separate flags, so both may be set at once.
    /// </summary>
    public class SendAuthenticationCodeParameters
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
        /// Gets or sets a value indicating whether to send by email.
        /// </summary>
        public bool SendByEmail { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to send by SMS.
        /// </summary>
        public bool SendBySMS { get; set; }


    }
}
