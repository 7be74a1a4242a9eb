using System.Collections.Generic;
using IdentityServer4;
using IdentityServer4.Models;
using Microsoft.Extensions.Configuration;

namespace Telrirex.IdentityServer.Configuration
{
    /// <summary>
    /// The clients of the token server. Redirect addresses hang off AppSettings:Authority (the hub
    /// address, ending with a slash); the token server itself runs below it as "identity".
    /// </summary>
    public static class Clients
    {
        public const string DesktopClientId = "00000000-0000-0000-0000-000000000000";
        public const string AccountsAdminClientId = "26E5AB0A-96A2-4C1E-B239-AA58CC686007";
        public const string AccountCenterClientId = "5DDCFF15-7B9D-4358-A233-B7CF3202EFC9";

        private static readonly string[] UserScopes =
        {
            IdentityServerConstants.StandardScopes.OpenId,
            IdentityServerConstants.StandardScopes.Profile,
            IdentityServerConstants.StandardScopes.Email,
            "upn",
            "groups",
            "wan",
            "api-ids"
        };

        public static IEnumerable<Client> GetClients(IConfiguration configuration)
        {
            string authority = configuration["AppSettings:Authority"];

            // The Excel add-in and the desktop programs sign in through a browser control and
            // keep the refresh token; the callback is compared in lower case.
            yield return new Client
            {
                ClientId = DesktopClientId,
                ClientName = "Desktop",
                AllowedGrantTypes = GrantTypes.Hybrid,
                RequireClientSecret = false,
                RequireConsent = false,
                AllowOfflineAccess = true,
                AlwaysIncludeUserClaimsInIdToken = true,
                RedirectUris = { (authority + "signin-oidc").ToLowerInvariant() },
                AllowedScopes = UserScopes
            };

            // The hub's account center.
            yield return new Client
            {
                ClientId = AccountCenterClientId,
                ClientName = "Account center",
                AllowedGrantTypes = GrantTypes.Code,
                RequireClientSecret = false,
                RequireConsent = false,
                AllowOfflineAccess = true,
                RedirectUris = { authority + "signin-oidc" },
                PostLogoutRedirectUris = { authority },
                AllowedScopes = UserScopes
            };

            // The accounts admin pages of this server (see Startup's "OpenIdConnect" scheme).
            yield return new Client
            {
                ClientId = AccountsAdminClientId,
                ClientName = "Accounts",
                AllowedGrantTypes = GrantTypes.Code,
                RequireClientSecret = false,
                RequireConsent = false,
                AllowOfflineAccess = true,
                // Its sign-in reads the Jet claims (uid, tid, role ...) from the id token alone.
                AlwaysIncludeUserClaimsInIdToken = true,
                RedirectUris = { authority + "identity/signin-oidc" },
                PostLogoutRedirectUris = { authority + "identity/signout-callback-oidc" },
                AllowedScopes = UserScopes
            };

            // The web app (PririNor.Web, its Web.config's ClientId): "code id_token" back to the hub's
            // signin-oidc, the code swapped without a secret; its session reads the Jet claims
            // (jst_login_username, idp) from the id token.
            yield return new Client
            {
                ClientId = "webportal",
                ClientName = "Web portal",
                AllowedGrantTypes = GrantTypes.Hybrid,
                RequireClientSecret = false,
                RequireConsent = false,
                AllowOfflineAccess = true,
                AlwaysIncludeUserClaimsInIdToken = true,
                RedirectUris = { authority + "signin-oidc" },
                PostLogoutRedirectUris = { authority },
                AllowedScopes = { IdentityServerConstants.StandardScopes.OpenId, IdentityServerConstants.StandardScopes.Profile }
            };

            // The service tier asks for tokens of its users (impersonation) with client credentials.
            yield return new Client
            {
                ClientId = configuration["AppSettings:ServiceClientId"],
                ClientName = "Service tier",
                AllowedGrantTypes = GrantTypes.ClientCredentials,
                ClientSecrets = { new Secret(configuration["AppSettings:ServiceClientSecret"].Sha256()) },
                AllowedScopes = { "api-ids", "api-ids-impersonate" }
            };
        }
    }
}
