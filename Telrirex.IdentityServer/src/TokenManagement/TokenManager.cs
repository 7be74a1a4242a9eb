/*
 * Obtains and caches an app-only Microsoft Graph access token through the client credentials
 * grant. The grant goes to a v2.0 token endpoint built from the configured authority pattern and
 * tenant. The constructor resolves the endpoint, the client id and the secret, and in production
 * it passes the secret through ClientSecretHelper.TryCurrentUserUnprotect. GetOffice365AccessToken
 * returns the cached token and calls ObtainClientCredentialsAccessToken only when none is cached
 * or the cached one has expired. The cache and its lock are static, so all instances share one
 * token.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using IdentityModel.Client;
using Telrirex.IdentityServer.Configuration;
using Telrirex.IdentityServer.Options;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Options;

namespace Telrirex.IdentityServer.TokenManagement
{
    public class TokenManager : ITokenManager
    {
        private static readonly object myLockObject = new object();
        private static JwtSecurityToken mySecurityToken;

        public TokenManager(IOptions<TokenManagerOptions> options, IHostingEnvironment env)
        {
            TokenManagerOptions opts = options?.Value;
            if (opts == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            if (env == null)
            {
                throw new ArgumentNullException(nameof(env));
            }

            // AadAuthority is a format pattern that receives the tenant as {0}. For example,
            // "…/{0}" with tenant "t1" gives "…/t1", and the token path is appended to that below.
            string aadAuthority = string.Format(opts.AadAuthority, opts.Tenant);

            string microsoftGraphClientId = opts.MicrosoftGraphClientId;
            string microsoftGraphClientSecret = opts.MicrosoftGraphClientSecret;

            // Unprotect the string
            if (env.IsProduction() && !ClientSecretHelper.TryCurrentUserUnprotect(microsoftGraphClientSecret, out microsoftGraphClientSecret))
            {
                const string ErrorMessage = "Failed to unprotect the MicrosoftGraphClientSecret from appsetting.xml. Please check the <MicrosoftGraphClientSecret> element exists and has the correct value.";
                throw new Exception(ErrorMessage);
            }

            Office365TokenEndpoint = aadAuthority + "/oauth2/v2.0/token";
            MicrosoftGraphClientId = microsoftGraphClientId;
            MicrosoftGraphClientSecret = microsoftGraphClientSecret;
        }

        private string Office365TokenEndpoint { get; }

        private string MicrosoftGraphClientId { get; }

        private string MicrosoftGraphClientSecret { get; }

        public string GetOffice365AccessToken()
        {
            // One static lock guards the static token, so only one caller refreshes it while the
            // others wait, including while the request below blocks on .Result.
            lock (myLockObject)
            {
                // A new token is requested only when none is cached or its exp time, read as UTC
                // in ValidTo, has passed.
                if (mySecurityToken == null || mySecurityToken.ValidTo <= DateTime.UtcNow)
                {
                    // Grab the security token via Client Credentials getting-access-without-a-user
                    string accessToken = ObtainClientCredentialsAccessToken();
                    // This constructor parses the JWT without validating it, only to read ValidTo.
                    // RawData then returns the original string.
                    mySecurityToken = new JwtSecurityToken(accessToken);
                }

                return mySecurityToken.RawData;
            }
        }

        private string ObtainClientCredentialsAccessToken()
        {
            using (var httpClient = new System.Net.Http.HttpClient())
            {
                // AuthorizationHeader sends the client id and secret as HTTP Basic credentials
                // rather than as form fields.
                var client = new TokenClient(httpClient, new TokenClientOptions
                {
                    Address = Office365TokenEndpoint,
                    ClientId = MicrosoftGraphClientId,
                    ClientSecret = MicrosoftGraphClientSecret,
                    ClientCredentialStyle = ClientCredentialStyle.AuthorizationHeader
                });
                // https://login.microsoftonline.com/<tenant>/oauth2/v2.0/token
                // https://graph.microsoft.com/.default might be all we need
                TokenResponse response = client.RequestClientCredentialsTokenAsync(
                    "https://graph.microsoft.com/.default").Result;

                // Success needs no error and a non-empty token. Otherwise the transport exception
                // is thrown, or a new one carrying the error text.
                if (!response.IsError && !string.IsNullOrEmpty(response.AccessToken))
                {
                    return response.AccessToken;
                }

                throw response.Exception ?? new Exception(response.Error);
            }
        }
    }
}
