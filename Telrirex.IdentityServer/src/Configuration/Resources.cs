using System.Collections.Generic;
using IdentityServer4.Models;

namespace Telrirex.IdentityServer.Configuration
{
    /// <summary>
    /// Scopes the clients ask for. The token server's own API is "identity-server": its scopes are
    /// api-ids and api-ids-impersonate, the latter for issuing tokens of other users.
    /// </summary>
    public static class Resources
    {
        public static IEnumerable<ApiResource> GetApiResources()
        {
            return new[]
            {
                new ApiResource("identity-server", "Identity server")
                {
                    Scopes =
                    {
                        new Scope("api-ids", "Identity server"),
                        new Scope("api-ids-impersonate", "Tokens of other users")
                    }
                }
            };
        }

        public static IEnumerable<IdentityResource> GetIdentityResources()
        {
            return new IdentityResource[]
            {
                new IdentityResources.OpenId(),
                new IdentityResources.Profile(),
                new IdentityResources.Email(),
                new IdentityResource("upn", new[] { "upn" }),
                new IdentityResource("groups", new[] { "jet_group" }),
                new IdentityResource("wan", new[] { "jst_login_username" })
            };
        }
    }
}
