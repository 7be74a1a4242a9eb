using System;
using System.Diagnostics.CodeAnalysis;
using SelviZa.Stelvio.Auth.Common;
using Nito.AsyncEx;

namespace SelviZa.Stelvio.Auth.Client;

/// <summary>
/// This class provides synchronous access to the .Net gRPC authentication client.
/// </summary>
[ExcludeFromCodeCoverage]
public static class GrpcGetAuthToken
{
    private static readonly object _sync = new();
    private static volatile bool _init;
    private static IAuthTokenProvider _tokenProvider;

    /// <summary>
    /// Gets or sets the token provider.
    /// </summary>
    public static IAuthTokenProvider TokenProvider
    {
        get => _tokenProvider;
        set
        {
            _tokenProvider = value;
            // Any assignment, including null, counts as initialized. A provider set before the
            // first call is used as is, and later host, port and trustStore arguments are ignored.
            _init = true;
        }
    }

    /// <summary>
    /// Clear cached access token and refresh token.
    /// </summary>
    /// <param name="host">Server address.</param>
    /// <param name="port">Server port number.</param>
    /// <param name="trustStore">Server trust store.</param>
    public static void ClearCachedToken(string host, int port, string trustStore)
    {
        InitAuthTokenProvider(host, port, trustStore);

        // AsyncContext.Run blocks the caller while running continuations on this thread, so
        // waiting cannot deadlock on a captured synchronization context.
        AsyncContext.Run(async () => await TokenProvider.ClearCachedTokenAsync());
    }

    /// <summary>
    /// Gets the authentication token.
    /// </summary>
    /// <param name="host">Server address.</param>
    /// <param name="port">Server port number.</param>
    /// <param name="trustStore">Server trust store.</param>
    /// <returns>AuthToken</returns>
    [ExcludeFromCodeCoverage]
    public static AuthToken GetAuthToken(string host, int port, string trustStore)
    {
        InitAuthTokenProvider(host, port, trustStore);

        // The default token means this blocking call cannot be cancelled.
        return AsyncContext.Run(async () => await TokenProvider.GetTokenAsync(default));
    }

    /// <summary>
    /// Logout.
    /// </summary>
    /// <param name="host">Server address.</param>
    /// <param name="port">Server port number.</param>
    /// <param name="trustStore">Server trust store.</param>
    [ExcludeFromCodeCoverage]
    public static void Logout(string host, int port, string trustStore)
    {
        InitAuthTokenProvider(host, port, trustStore);

        AsyncContext.Run(async () => await TokenProvider.LogoutTokenAsync(default));
    }

    private static void InitAuthTokenProvider(string host, int port, string trustStore)
    {
        // Double-checked locking, where volatile _init makes the unlocked read see a completed
        // assignment, ensures only the first caller's host, port and trust store create the
        // provider.
        if (!_init)
        {
            lock (_sync)
            {
                if (!_init)
                {
                    // SSL is always on for these entry points.
                    var client = AuthClient.Create(host, port, true, trustStore);
                    TokenProvider = new AuthTokenProvider(client);
                }
            }
        }
    }
}
