using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using GartaDex;
using IdentityModel.Client;
using Newtonsoft.Json.Linq;
using Telrirex.Services.Client.ServiceClientProviders;
using Telrirex.Services.Shared.Models;

namespace Telrirex.Services.Client
{
    /// <summary>
    /// Talks to the token server, which is hosted under "identity" below the Jet Hub address:
    /// discovery, refresh-token and client-credentials requests, and impersonation tokens.
    /// </summary>
    internal class IdentityServerClient : IIdentityServerClient
    {
        private static readonly HttpClient myHttpClient = new HttpClient();

        private readonly IClientCredentialsConfiguration myConfiguration;

        private IdentityServerClient(IClientCredentialsConfiguration configuration)
        {
            myConfiguration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public static IIdentityServerClient Create(IClientCredentialsConfiguration configuration)
        {
            return new IdentityServerClient(configuration);
        }

        /// <summary>
        /// Reads the discovery document of the token server behind the given Jet Hub address.
        /// </summary>
        public static DiscoveryDocumentResponse GetDiscoveryResponse(string jetHubUri)
        {
            return GetDiscoveryResponseAsync(jetHubUri).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Swaps the stored refresh token for a new access token; a new refresh token in the answer is saved.
        /// </summary>
        public static TokenResponse RefreshToken(IUserTokenServiceClientProviderConfiguration configuration)
        {
            // The configuration is read and saved on the caller's thread: the web app's keeps the token
            // in the request's session, which the awaits below (ConfigureAwait(false)) leave behind.
            var response = RefreshTokenAsync(configuration.JetHubUri, configuration.ClientId, configuration.RefreshToken).GetAwaiter().GetResult();
            if (!response.IsError && !string.IsNullOrEmpty(response.RefreshToken))
            {
                configuration.SaveToken(response.RefreshToken);
            }

            return response;
        }

        /// <summary>
        /// Gets a client-credentials token for the configured scope, then asks the token server for a token of the user.
        /// </summary>
        public async Task<string> GetImpersonationToken(string uuid)
        {
            var discovery = await GetDiscoveryResponseAsync(myConfiguration.JetHubUri).ConfigureAwait(false);
            var clientToken = await myHttpClient.RequestClientCredentialsTokenAsync(new ClientCredentialsTokenRequest
            {
                Address = discovery.TokenEndpoint,
                ClientId = myConfiguration.ClientId,
                ClientSecret = myConfiguration.ClientSecret,
                Scope = myConfiguration.Scope
            }).ConfigureAwait(false);
            if (clientToken.IsError)
            {
                throw new BelroTiaException(clientToken.Error, clientToken.Exception);
            }

            using (var request = new HttpRequestMessage(HttpMethod.Get, GetAuthority(myConfiguration.JetHubUri) + "/api/token/issue/" + Uri.EscapeDataString(uuid)))
            {
                request.SetBearerToken(clientToken.AccessToken);
                using (var response = await myHttpClient.SendAsync(request).ConfigureAwait(false))
                {
                    // The token server answers { error, errorMessage, token }, with status 400 on failure.
                    var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    JObject result;
                    try
                    {
                        result = JObject.Parse(body);
                    }
                    catch (Exception ex)
                    {
                        throw new BelroTiaException($"{(int)response.StatusCode} {response.ReasonPhrase}", ex);
                    }

                    if ((bool?)result["error"] != false || string.IsNullOrEmpty((string)result["token"]))
                    {
                        throw new BelroTiaException((string)result["errorMessage"]);
                    }

                    return (string)result["token"];
                }
            }
        }

        /// <summary>
        /// True when the user's impersonation token holds one of the given groups.
        /// </summary>
        public async Task<bool> IsUserInGroups(UserGroups userGroupsModel)
        {
            var token = new JwtSecurityToken(await GetImpersonationToken(userGroupsModel.Uuid).ConfigureAwait(false));
            return token.Claims.Any(c => c.Type == JetClaimTypes.Group && userGroupsModel.Groups.Contains(c.Value, StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The token server has no directory search for service clients; searching is done by the service tier.
        /// </summary>
        public Task<IList<Identity>> SearchActiveDirectory(string searchTerm)
        {
            throw new NotSupportedException();
        }

        private static async Task<DiscoveryDocumentResponse> GetDiscoveryResponseAsync(string jetHubUri)
        {
            var discovery = await myHttpClient.GetDiscoveryDocumentAsync(GetAuthority(jetHubUri)).ConfigureAwait(false);
            if (discovery.IsError)
            {
                throw new BelroTiaException(discovery.Error, discovery.Exception);
            }

            return discovery;
        }

        private static async Task<TokenResponse> RefreshTokenAsync(string jetHubUri, string clientId, string refreshToken)
        {
            var discovery = await GetDiscoveryResponseAsync(jetHubUri).ConfigureAwait(false);
            return await myHttpClient.RequestRefreshTokenAsync(new RefreshTokenRequest
            {
                Address = discovery.TokenEndpoint,
                ClientId = clientId,
                RefreshToken = refreshToken
            }).ConfigureAwait(false);
        }

        private static string GetAuthority(string jetHubUri)
        {
            return jetHubUri.TrimEnd('/') + "/identity";
        }
    }

    /// <summary>
    /// A user and the groups to look for.
    /// </summary>
    internal class UserGroups
    {
        public string Uuid { get; set; }

        public IList<string> Groups { get; set; } = new List<string>();
    }
}
