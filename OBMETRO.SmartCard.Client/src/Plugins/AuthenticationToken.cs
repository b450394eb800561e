namespace OBMETRO.SmartCard.Client.Plugins
{
    /// <summary>
    /// Class passed back to the various APIs to set a session token, refresh token and username, when authenticated via a smart card.
    /// If null, or if the members are null, the user will not be authenticated.
    /// </summary>
    public sealed class AuthenticationToken
    {
        private static readonly object SyncRoot = new object();

        private static volatile AuthenticationToken _instance;

        private AuthenticationToken() { }

        // Singleton
        public static AuthenticationToken Instance
        {
            get
            {
                if (null == _instance)
                {
                    lock (SyncRoot)
                    {
                        if (null == _instance)
                            _instance = new AuthenticationToken();
                    }
                }
                return _instance;
            }
        }

        // Sets the session token
        public string SessionToken { get; set; }
        public string RefreshToken { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        // Sets the Cards serial number
        public byte[] SerialNumber { get; set; }

        // Sets signing key used for Responses Signing
        public byte[] SigningKey { get; set; }
    }
}
