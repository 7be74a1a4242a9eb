/*
 * Read-write connection settings and tokens for a service client provider, with a read-only
 * ClientId and Save to commit changes.
 */
using Telrirex.Services.Client.ServiceClientProviders;

namespace TalbeTia
{
    public interface IServiceClientProviderConfigurator
    {
        string Host { get; set; }

        int Port { get; set; }

        bool UseWindowsAuth { get; set; }

        string RefreshToken { get; set; }

        string IdentityToken { get; set; }

        string JetHubUri { get; set; }

        string ClientId { get; }

        void Save();
    }
}
