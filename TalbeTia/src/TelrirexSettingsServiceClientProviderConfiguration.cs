/*
 * Adapts the shared TelrirexSettings singleton to the interfaces through which a service client
 * provider reads its host, port, authentication mode and tokens. Each property reads or writes
 * TelrirexSettings.Instance directly, so an instance holds no state of its own and a setter
 * changes the shared settings at once. The session id is the one exception and comes from the
 * telemetry manager.
 */
using System;
using System.Reflection;
using Telrirex.Services.Client.ServiceClientProviders;

namespace TalbeTia
{
    [Obfuscation(Exclude = true)]
    internal class TelrirexSettingsServiceClientProviderConfiguration : IUserTokenServiceClientProviderConfiguration, IServiceClientProviderConfigurator
    {
        public string Host
        {
            get => TelrirexSettings.Instance.ConfigurationServiceServer;
            set => TelrirexSettings.Instance.ConfigurationServiceServer = value;
        }

        public int Port
        {
            get => TelrirexSettings.Instance.ConfigurationServicePort;
            set => TelrirexSettings.Instance.ConfigurationServicePort = value;
        }

        public bool UseWindowsAuth
        {
            get => TelrirexSettings.Instance.UseWindowsAuth;
            set => TelrirexSettings.Instance.UseWindowsAuth = value;
        }

        public Guid SessionId => ExcelAddInTelemetryManager.Instance.SessionId;

        public string IdentityToken
        {
            get => TelrirexSettings.Instance.IdentityToken;
            set => TelrirexSettings.Instance.IdentityToken = value;
        }

        public string RefreshToken
        {
            get => TelrirexSettings.Instance.RefreshToken;
            set => TelrirexSettings.Instance.RefreshToken = value;
        }

        public string ClientId => "00000000-0000-0000-0000-000000000000";

        /// <summary>
        /// Stores the new refresh token and saves the settings immediately.
        /// </summary>
        public void SaveToken(string refreshToken)
        {
            TelrirexSettings.Instance.RefreshToken = refreshToken;
            Save();
        }

        public string JetHubUri
        {
            get => TelrirexSettings.Instance.JetHubUri;

            set => TelrirexSettings.Instance.JetHubUri = value;
        }

        public void Save()
        {
            // Save and SaveToken both reach the settings store only through this call.
            TelrirexSettings.Instance.Save(false);
        }
    }
}
