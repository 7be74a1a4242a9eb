// Stand-in for the outside sign-in library SelviZa.Stelvio.Auth.Common (not served by NuGet):
// only the members that the solution calls.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SelviZa.Stelvio.Auth.Common
{
    /// <summary>
    /// A client that gets and drops sign-in tokens for one product.
    /// </summary>
    public interface IAuthClient
    {
        string Product { get; set; }

        void Initialize(Action<AuthClientInitializeConfig> configureConfig);

        Task<AuthToken> AcquireTokenAsync(CancellationToken cancellationToken);

        Task<bool> LogoutAsync(CancellationToken cancellationToken);
    }

    /// <summary>
    /// Settings handed to <see cref="IAuthClient.Initialize" />; no caller sets any yet.
    /// </summary>
    public class AuthClientInitializeConfig
    {
    }

    /// <summary>
    /// A token, or the error that kept one from being issued.
    /// </summary>
    public class AuthToken
    {
        public string AccessToken { get; set; }

        public DateTime ExpirationDate { get; set; }

        public string ErrorMessage { get; set; }

        public Exception Exception { get; set; }
    }
}
