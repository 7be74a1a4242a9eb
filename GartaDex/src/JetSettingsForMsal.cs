using GartaDex.Attributes;

namespace GartaDex
{
    /// <summary>
    /// Sign-in settings. Only members marked Serialize are persisted, and RefreshToken is also
    /// marked Encrypt.
    /// </summary>
    public class JetSettingsForMsal
    {
        private bool myUseCentralizedSettings;

        /// <summary>
        /// Whether or not to use centralized settings.
        /// </summary>
        [Serialize(SerializeMemberType.Property)]
        public bool UseCentralizedSettings
        {
            // Centralized settings can only be used by Office Integrator.  For other 
            // individual apps we need to use the local settings.
            get => myUseCentralizedSettings;
            set
            {
                myUseCentralizedSettings = value;
                // UseLocalSettings always ends up as the opposite of this value. Setting
                // UseLocalSettings directly can break that pairing until this setter runs again.
                UseLocalSettings = !value;
            }
        }

        /// <summary>
        /// The Configuration Service Server name.
        /// </summary>
        [Serialize(SerializeMemberType.Property)]
        public string ConfigurationServiceServer { get; set; }

        /// <summary>
        /// The Configuration Service Server port number.
        /// </summary>
        [Serialize(SerializeMemberType.Property)]
        public int ConfigurationServicePort { get; set; }

        /// <summary>
        /// The Connector Configuration Browser Uri.
        /// </summary>
        [Serialize(SerializeMemberType.Property)]
        public string JetHubUri { get; set; }
   
        [Serialize(SerializeMemberType.Property)]
        [Encrypt]
        public string RefreshToken { get; set; }

        public string RedirectUri { get; set; }

        public bool UseLocalSettings { get; set; }

        public Caller MsalCaller { get; set; }

        /// <summary>
        /// Whether or not to use Windows authentication.
        /// </summary>
        [Serialize(SerializeMemberType.Property)]
        public bool UseWindowsAuth { get; set; } = true;

        public string SqlConnectionString { get; set; }

        /// <summary>
        /// Generate the RedirectUri. 
        /// Ensures there is a trailing slash on the base JetHubUri.
        /// </summary>
        public void GenerateJetHubRedirectUri()
        {
            RedirectUri = JetHubUri + (JetHubUri.EndsWith("/") ? "" : "/") + "DataSources/Authorize";
        }

        /// <summary>
        /// Generate the JetHubUri based on RedirectUri.
        /// </summary>
        public void GenerateJetHubUri()
        {
            // This removes every occurrence of the path but keeps the trailing slash. It reverses
            // GenerateJetHubRedirectUri only when the base already ended with "/".
            JetHubUri = RedirectUri.Replace("DataSources/Authorize", "");
        }
    }
}
