/*
 * Picks a B2C or an Auth0 client on each call from the configuration fetched through the provider,
 * and forwards token acquisition and logout to that client. Both inner clients read the shared
 * cached configuration field through lambdas, so each call reloads it before delegating. Product
 * and Initialize go to both clients, so whichever one is chosen later is already set up.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;
using SelviZa.Stelvio.Auth.Client.Auth0;
using SelviZa.Stelvio.Auth.Client.B2C;
using SelviZa.Stelvio.Auth.Common;
using SelviZa.Stelvio.Auth.Grpc.Client;

namespace SelviZa.Stelvio.Auth.Client;

/// <summary>
/// Handle authentication against B2C or Auth0 endpoint.
/// </summary>
[ExcludeFromCodeCoverage]
public class AuthClient : IAuthClient
{
    private readonly Auth0AuthClient _auth0Client;
    private readonly B2CAuthClient _b2CClient;
    private readonly IServiceAuthConfigProvider _configProvider;
    private string _product;

    /// <summary>
    /// This field is reassigned on every token or logout call. Before the first call it is null, so
    /// the inner clients' lambdas yield null.
    /// </summary>
    private ServiceAuthConfig _serviceAuthConfig;

    /// <summary>
    /// Setup gRPC authorization client.
    /// </summary>
    public AuthClient(IServiceAuthConfigProvider configProvider)
    {
        _configProvider = configProvider ?? throw new ArgumentNullException(nameof(configProvider));

        // The lambdas read the field when invoked, not at construction, so the inner clients see
        // the latest configuration loaded by LoadConfigAndGetClientAsync.
        _b2CClient = new B2CAuthClient(() => _serviceAuthConfig?.B2C);
        _auth0Client = new Auth0AuthClient(() => _serviceAuthConfig?.Auth0);
    }

    public async Task<AuthToken> AcquireTokenAsync(CancellationToken cancellationToken)
    {
        var client = await LoadConfigAndGetClientAsync();

        return await client.AcquireTokenAsync(cancellationToken);
    }

    public async Task<bool> LogoutAsync(CancellationToken cancellationToken)
    {
        try
        {
            var client = await LoadConfigAndGetClientAsync();

            return await client.LogoutAsync(cancellationToken);
        }
        catch
        {
            // Any failure, including a configuration load error or the no-supported-method
            // exception, is reported as false instead of being thrown.
            return false;
        }
    }

    public string Product
    {
        get => _product;
        set
        {
            _product = value;

            _b2CClient.Product = value;
            _auth0Client.Product = value;
        }
    }

    public void Initialize(Action<AuthClientInitializeConfig> configureConfig)
    {
        if (configureConfig == null)
        {
            throw new ArgumentNullException(nameof(configureConfig));
        }

        _b2CClient.Initialize(config => configureConfig(config));
        _auth0Client.Initialize(config => configureConfig(config));
    }

    public static AuthClient Create(string host, int port, bool useSsl, string trustStore, IFileSystem fileSystem = null)
    {
        fileSystem ??= new FileSystem();

        var configProvider = new ServiceAuthConfigProvider(fileSystem, host, port, useSsl, trustStore);
        var client = new AuthClient(configProvider);
        // A no-op callback still runs Initialize on both inner clients before the instance is
        // returned.
        client.Initialize(_ => { });

        return client;
    }

    private async Task<IAuthClient> LoadConfigAndGetClientAsync()
    {
        _serviceAuthConfig = await _configProvider.GetConfigAsync();
        // B2C wins when both are configured. If neither is configured, the call throws.
        if (_serviceAuthConfig.B2C != null)
        {
            return _b2CClient;
        }

        if (_serviceAuthConfig.Auth0 != null)
        {
            return _auth0Client;
        }

        throw new InvalidOperationException("No supported authentication method.");
    }
}
