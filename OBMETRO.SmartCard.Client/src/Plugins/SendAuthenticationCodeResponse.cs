namespace OBMETRO.SmartCard.Client.Plugins
{
    /// <summary>
    /// Result of sending an authentication code. SentEmail and SentSMS report each channel on its
    /// own, beside Success and FailureReason for the request as a whole.
    /// </summary>
    public class SendAuthenticationCodeResponse
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="SendAuthenticationCodeResponse"/> is success.
        /// </summary>
        /// <value>
        ///   <c>true</c> if success; otherwise, <c>false</c>.
        /// </value>
        public bool Success { get; set; }

        /// <summary>
        /// Gets or sets the reason for a failure.
        /// </summary>
        /// <value>
        /// The reason for a failure.
        /// </value>
        public string FailureReason { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether email authentication was sent.
        /// </summary>
        /// <value>
        /// <c>true</c> if email authentication was sent; otherwise, <c>false</c>.
        /// </value>
        public bool SentEmail { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether sms authentication was sent.
        /// </summary>
        /// <value>
        /// <c>true</c> if SMS authentication was sent; otherwise, <c>false</c>.
        /// </value>
        public bool SentSMS { get; set; }
    }
}
