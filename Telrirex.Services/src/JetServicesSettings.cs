using System.Configuration;

namespace Telrirex.Services
{
    /// <summary>
    /// The service's own settings (activation code, logging, mail server, engine pipe timeout), kept
    /// per service account by the settings provider; Save writes them, Reload reads them again.
    /// </summary>
    internal sealed class JetServicesSettings : ApplicationSettingsBase
    {
        public static JetServicesSettings Instance { get; } = (JetServicesSettings)Synchronized(new JetServicesSettings());

        [UserScopedSetting, DefaultSettingValue("")]
        public string ActivationCode
        {
            get { return (string)this[nameof(ActivationCode)]; }
            set { this[nameof(ActivationCode)] = value; }
        }

        /// <summary>
        /// An activation token that has not expired is used again instead of asking the activation server.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool KeepUnexpiredToken
        {
            get { return (bool)this[nameof(KeepUnexpiredToken)]; }
            set { this[nameof(KeepUnexpiredToken)] = value; }
        }

        /// <summary>
        /// Milliseconds a report engine waits for its pipe.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("30000")]
        public int PipeClientTimeout
        {
            get { return (int)this[nameof(PipeClientTimeout)]; }
            set { this[nameof(PipeClientTimeout)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool EnableVerboseLogging
        {
            get { return (bool)this[nameof(EnableVerboseLogging)]; }
            set { this[nameof(EnableVerboseLogging)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SmtpServer
        {
            get { return (string)this[nameof(SmtpServer)]; }
            set { this[nameof(SmtpServer)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("25")]
        public int SmtpPort
        {
            get { return (int)this[nameof(SmtpPort)]; }
            set { this[nameof(SmtpPort)] = value; }
        }

        /// <summary>
        /// Milliseconds.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("100000")]
        public int SmtpSendTimeout
        {
            get { return (int)this[nameof(SmtpSendTimeout)]; }
            set { this[nameof(SmtpSendTimeout)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool SmtpUseSsl
        {
            get { return (bool)this[nameof(SmtpUseSsl)]; }
            set { this[nameof(SmtpUseSsl)] = value; }
        }

        /// <summary>
        /// The Microsoft 365 mail application (saved with the SMTP settings): client, tenant, redirect
        /// address, secret (kept encrypted as SmtpSettings holds it) and sender.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string M365ClientID
        {
            get { return (string)this[nameof(M365ClientID)]; }
            set { this[nameof(M365ClientID)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string M365TenantID
        {
            get { return (string)this[nameof(M365TenantID)]; }
            set { this[nameof(M365TenantID)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string M365RedirectURI
        {
            get { return (string)this[nameof(M365RedirectURI)]; }
            set { this[nameof(M365RedirectURI)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string M365Secret
        {
            get { return (string)this[nameof(M365Secret)]; }
            set { this[nameof(M365Secret)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string M365SenderEmail
        {
            get { return (string)this[nameof(M365SenderEmail)]; }
            set { this[nameof(M365SenderEmail)] = value; }
        }

        /// <summary>
        /// The account signed in for mail.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string M365AccountId
        {
            get { return (string)this[nameof(M365AccountId)]; }
            set { this[nameof(M365AccountId)] = value; }
        }
    }
}
