/*
 * Supplies the admin console's service-client connection settings. Host and port are read and
 * written directly on the application settings object and are persisted only when Save is called.
 * Only Windows authentication is supported: UseWindowsAuth is fixed at true and the session id is
 * empty. The token, client id and hub address accessors all throw the shared
 * NotSupportedException.
 */
using TalbeTia;
using Telrirex.Configuration.Console.Properties;
using Telrirex.Services.Client.ServiceClientProviders;
using Settings = Telrirex.Configuration.Console.Properties.Settings;

namespace Telrirex.Configuration.Console.ServiceConfigurationProviders
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class ConfigurationConsoleServiceClientProviderConfiguration : IServiceClientProviderConfiguration, IServiceClientProviderConfigurator
    {
        /// <summary>
        /// One exception instance is created per object and rethrown by every unsupported accessor.
        /// </summary>
        private readonly System.NotSupportedException NotSupportedException = new System.NotSupportedException("The admin console only supports windows authentication.");

        public string Host
        {
            get { return Settings.Default.ConfigurationServiceHost; }
            set { Settings.Default.ConfigurationServiceHost = value; }
        }

        public int Port
        {
            // Port is backed by the DataSourceServicePort setting, while Host uses
            // ConfigurationServiceHost.
            get { return Settings.Default.DataSourceServicePort; }
            set { Settings.Default.DataSourceServicePort = value; }
        }

        public bool UseWindowsAuth
        {
            get { return true; }
            set { throw NotSupportedException; }
        }

        public System.Guid SessionId
        {
            get { return System.Guid.Empty; }
        }

        public string IdentityToken
        {
            get { throw NotSupportedException; }
            set { throw NotSupportedException; }
        }

        public string RefreshToken
        {
            get { throw NotSupportedException; }
            set { throw NotSupportedException; }
        }

        public string ClientId
        {
            get { throw NotSupportedException; }
        }

        public string JetHubUri
        {
            get { throw NotSupportedException; }
            set { throw NotSupportedException; }
        }

        public void Save()
        {
            // The setters only change the in-memory settings, so nothing is persisted until this
            // runs.
            Properties.Settings.Default.Save();
        }
    }
}
