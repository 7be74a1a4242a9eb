/*
 * Configuration contracts for token-based clients. The user-token and client-id variants extend
 * the host, port and session base, while the client-credential settings stand apart from that
 * base.
 */
using GartaDex.Networking;

namespace Telrirex.Services.Client.ServiceClientProviders
{
    interface ITokenServiceClientProviderConfiguration : IServiceClientProviderConfiguration
    {
        string ClientId { get; }

        string JetHubUri { get; }
    }

    interface IClientCredentialsConfiguration
    {
        string ClientId { get; }

        string JetHubUri { get; }

        string ClientSecret { get; }

        string Scope { get; }

        string Uuid { get; }
    }

    interface IBearerTokenServiceClientProviderConfiguration : IServiceClientProviderConfiguration
    {
        /// <summary>
        /// The token comes from a delegate, so it is fetched each time the delegate is invoked
        /// rather than stored as a fixed value.
        /// </summary>
        System.Func<string> GetAccessToken { get; }
    }

    interface IUserTokenServiceClientProviderConfiguration : ITokenServiceClientProviderConfiguration
    {
        string RefreshToken { get; }
        
        void SaveToken(string refreshToken);
    }
}
