// Stand-in for Microsoft.Owin (Katana), which NuGet does not serve: the authentication types.
using System.Collections.Generic;
using System.Security.Claims;

namespace Microsoft.Owin.Security
{
    public class AuthenticationProperties
    {
        public AuthenticationProperties()
            : this(null) { }

        public AuthenticationProperties(IDictionary<string, string> dictionary)
        {
            Dictionary = dictionary ?? new Dictionary<string, string>();
        }

        public IDictionary<string, string> Dictionary { get; }

        public string RedirectUri
        {
            get { return Dictionary.TryGetValue(".redirect", out var value) ? value : null; }
            // Setting null stores a null entry under ".redirect" in this stub, whereas Katana
            // removes the key; the getter returns null either way.
            set { Dictionary[".redirect"] = value; }
        }
    }

    public class AuthenticationTicket
    {
        public AuthenticationTicket(ClaimsIdentity identity, AuthenticationProperties properties)
        {
            Identity = identity;
            Properties = properties;
        }

        public ClaimsIdentity Identity { get; }
        public AuthenticationProperties Properties { get; }
    }

    public class AuthenticationResponseGrant
    {
        public AuthenticationResponseGrant(ClaimsPrincipal principal, AuthenticationProperties properties)
        {
            Principal = principal;
            Properties = properties;
        }

        public ClaimsPrincipal Principal { get; }
        public AuthenticationProperties Properties { get; }
    }

    public class AuthenticationResponseRevoke
    {
        public AuthenticationResponseRevoke(string[] authenticationTypes, AuthenticationProperties properties)
        {
            AuthenticationTypes = authenticationTypes;
            Properties = properties;
        }

        public string[] AuthenticationTypes { get; }
        public AuthenticationProperties Properties { get; }
    }

    public interface IAuthenticationManager
    {
        ClaimsPrincipal User { get; set; }
        AuthenticationResponseGrant AuthenticationResponseGrant { get; }
        AuthenticationResponseRevoke AuthenticationResponseRevoke { get; }
        void SignIn(AuthenticationProperties properties, params ClaimsIdentity[] identities);
        void SignOut(AuthenticationProperties properties, params string[] authenticationTypes);
    }
}
