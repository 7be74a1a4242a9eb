// Stand-in for the outside sign-in library SelviZa.Stelvio.Auth.Common (not served by NuGet):
// only the members that the solution calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelviZa.Stelvio.Auth.Common
{
    /// <summary>
    /// Where and how to sign in against an Azure AD B2C tenant.
    /// </summary>
    public class B2CConfig
    {
        /// <summary>
        /// Compares every setting, scopes in order.
        /// </summary>
        public static IEqualityComparer<B2CConfig> Comparer { get; } = new B2CConfigComparer();

        public string AppClientId { get; set; }

        public string ApiClientId { get; set; }

        public string Domain { get; set; }

        public string Instance { get; set; }

        public string RedirectUri { get; set; }

        public List<string> Scopes { get; set; }

        public string SignUpSignInPolicyId { get; set; }

        /// <summary>
        /// The tenant's end-session address, which then sends the browser to redirectUrl.
        /// </summary>
        public string GetLogOutUrl(string redirectUrl)
        {
            return $"{Instance?.TrimEnd('/')}/{Domain}/{SignUpSignInPolicyId}/oauth2/v2.0/logout?post_logout_redirect_uri={Uri.EscapeDataString(redirectUrl ?? string.Empty)}";
        }

        private class B2CConfigComparer : IEqualityComparer<B2CConfig>
        {
            public bool Equals(B2CConfig x, B2CConfig y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (x == null || y == null)
                    return false;

                return x.AppClientId == y.AppClientId && x.ApiClientId == y.ApiClientId && x.Domain == y.Domain &&
                       x.Instance == y.Instance && x.RedirectUri == y.RedirectUri &&
                       x.SignUpSignInPolicyId == y.SignUpSignInPolicyId &&
                       (x.Scopes ?? new List<string>()).SequenceEqual(y.Scopes ?? new List<string>());
            }

            public int GetHashCode(B2CConfig obj)
            {
                if (obj == null)
                    return 0;

                var hash = 17;
                foreach (var value in new[] { obj.AppClientId, obj.ApiClientId, obj.Domain, obj.Instance, obj.RedirectUri, obj.SignUpSignInPolicyId }.Concat(obj.Scopes ?? new List<string>()))
                {
                    hash = hash * 31 + (value?.GetHashCode() ?? 0);
                }

                return hash;
            }
        }
    }
}
