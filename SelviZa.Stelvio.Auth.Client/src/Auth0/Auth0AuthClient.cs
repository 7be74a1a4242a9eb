using System;
using System.Threading;
using System.Threading.Tasks;
using SelviZa.Stelvio.Auth.Common;

namespace SelviZa.Stelvio.Auth.Client.Auth0;

/// <summary>
/// Stand-in for the Auth0 sign-in client: no Auth0 client library is available here, so every
/// sign-in comes back as a token that carries the error, and logging out has nothing to do.
/// </summary>
public class Auth0AuthClient : IAuthClient
{
    private readonly AuthClientInitializeConfig _clientConfig = new();
    private readonly Func<Auth0Config> _getConfig;

    public Auth0AuthClient(Func<Auth0Config> getConfig)
    {
        _getConfig = getConfig ?? throw new ArgumentNullException(nameof(getConfig));
    }

    public string Product { get; set; }

    public void Initialize(Action<AuthClientInitializeConfig> configureConfig)
    {
        configureConfig?.Invoke(_clientConfig);
    }

    public Task<AuthToken> AcquireTokenAsync(CancellationToken cancellationToken)
    {
        var domain = _getConfig()?.Domain;
        return Task.FromResult(new AuthToken { ErrorMessage = $"Auth0 sign-in ({domain}) is not available." });
    }

    public Task<bool> LogoutAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult(true);
    }
}
