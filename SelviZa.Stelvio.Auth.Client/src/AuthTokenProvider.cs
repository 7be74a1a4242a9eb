using System;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using SelviZa.Stelvio.Auth.Common;

namespace SelviZa.Stelvio.Auth.Client;

/// <summary>
/// Keeps the last token of a sign-in client and hands it out until shortly before it expires;
/// then the client is asked for a new one. Tokens that carry an error are handed out but not kept.
/// </summary>
public class AuthTokenProvider : IAuthTokenProvider
{
    /// <summary>
    /// A token this close to its expiry is renewed, so that it does not expire during a call.
    /// </summary>
    private static readonly TimeSpan ExpiryMargin = TimeSpan.FromMinutes(1);

    private readonly IAuthClient _client;
    private readonly AsyncLock _lock = new();
    private AuthToken _token;

    public AuthTokenProvider(IAuthClient client)
    {
        _client = client ?? throw new ArgumentNullException(nameof(client));
    }

    public async Task<AuthToken> GetTokenAsync(CancellationToken cancellationToken)
    {
        using (await _lock.LockAsync(cancellationToken))
        {
            if (_token != null && _token.ExpirationDate - ExpiryMargin > DateTime.Now)
            {
                return _token;
            }

            var token = await _client.AcquireTokenAsync(cancellationToken);
            _token = token != null && string.IsNullOrEmpty(token.ErrorMessage) && token.Exception == null ? token : null;
            return token;
        }
    }

    public async Task ClearCachedTokenAsync()
    {
        using (await _lock.LockAsync())
        {
            _token = null;
        }
    }

    public async Task LogoutTokenAsync(CancellationToken cancellationToken)
    {
        using (await _lock.LockAsync(cancellationToken))
        {
            _token = null;
            await _client.LogoutAsync(cancellationToken);
        }
    }
}
