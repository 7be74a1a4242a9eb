// Stand-in for SelviZa.Stelvio.Auth.Common (outside sign-in library, not served by NuGet): the
// token provider contract and the Auth0 settings that the code calls.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SelviZa.Stelvio.Auth.Common
{
    /// <summary>Hands out tokens for calls, signing in when needed.</summary>
    public interface IAuthTokenProvider
    {
        Task ClearCachedTokenAsync();
        Task<AuthToken> GetTokenAsync(CancellationToken cancellationToken);
        Task LogoutTokenAsync(CancellationToken cancellationToken);
    }

    /// <summary>Auth0 sign-in settings.</summary>
    public class Auth0Config
    {
        public string Audience { get; set; }
        public string ClientId { get; set; }
        public string Domain { get; set; }
        public List<string> Scopes { get; set; } = new List<string>();
    }
}
