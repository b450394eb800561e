namespace OBMETRO.SmartCard.Client.Plugins
{
    public class InitialiseAuthenticationResponse
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="InitialiseAuthenticationResponse"/> is success.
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
        /// Gets or sets a value indicating whether email authentication is available.
        /// </summary>
        /// <value>
        /// <c>true</c> if email is available; otherwise, <c>false</c>.
        /// </value>
        public bool EmailAvailable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether SMS authentication is available.
        /// </summary>
        /// <value>
        /// <c>true</c> if SMS is available; otherwise, <c>false</c>.
        /// </value>
        public bool SMSAvailable { get; set; }

        /// <summary>
        /// Gets or sets an obfuscated email for the person being authenticated.
        /// </summary>
        /// <value>
        /// The obfuscated email.
        /// </value>
        public string ObfuscatedEmail { get; set; }

        /// <summary>
        /// Gets or sets an obfuscated SMS number for the person being authenticated.
        /// </summary>
        /// <value>
        /// The obfuscated SMS.
        /// </value>
        public string ObfuscatedSMS { get; set; }

        /// <summary>
        /// Gets or sets the session token to be used with secure, cloud-based operations.
        /// </summary>
        /// <value>
        /// The session token.
        /// </value>
        public string SessionToken { get; set; }

        /// <summary>
        /// Gets or sets the refresh token to be used with secure, cloud-based operations.
        /// </summary>
        /// <value>
        /// The refresh token.
        /// </value>
        public string RefreshToken { get; set; }
    }
}
