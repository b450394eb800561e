namespace OBMETRO.SmartCard.Client.Plugins
{
    /// <summary>
    /// Result of completing authentication. FailureReason explains a false Success. The session and
    /// refresh tokens are for later cloud-based web API operations.
    /// </summary>
    public class ContinueAuthenticationResponse
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ContinueAuthenticationResponse"/> is success.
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
        /// This is the session token to be used throughout the web API for cloud-based operations.
        /// </summary>
        public string SessionToken { get; set; }

        /// <summary>
        /// Gets or sets the refresh token to be used with secure, cloud-based operations.
        /// </summary>
        public string RefreshToken { get; set; }
    }
}
