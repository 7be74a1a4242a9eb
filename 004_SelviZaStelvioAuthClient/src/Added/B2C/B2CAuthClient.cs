using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using SelviZa.Stelvio.Auth.Common;

namespace SelviZa.Stelvio.Auth.Client.B2C;

/// <summary>
/// Signs in against Azure AD B2C with MSAL: silently with a signed-in account when it can,
/// else in the browser. Failures come back as a token that carries the error.
/// </summary>
public class B2CAuthClient : IAuthClient
{
    private readonly AuthClientInitializeConfig _clientConfig = new();
    private readonly Func<B2CConfig> _getConfig;
    private IPublicClientApplication _client;
    private B2CConfig _clientFor;

    public B2CAuthClient(Func<B2CConfig> getConfig)
    {
        _getConfig = getConfig ?? throw new ArgumentNullException(nameof(getConfig));
    }

    public string Product { get; set; }

    public void Initialize(Action<AuthClientInitializeConfig> configureConfig)
    {
        configureConfig?.Invoke(_clientConfig);
    }

    public async Task<AuthToken> AcquireTokenAsync(CancellationToken cancellationToken)
    {
        try
        {
            var config = LoadConfig();
            var client = GetClient(config);
            var scopes = config.Scopes ?? Enumerable.Empty<string>();
            var account = (await client.GetAccountsAsync()).FirstOrDefault();
            AuthenticationResult result;
            try
            {
                if (account == null)
                {
                    throw new MsalUiRequiredException("no_account", "No signed-in account.");
                }

                result = await client.AcquireTokenSilent(scopes, account).ExecuteAsync(cancellationToken);
            }
            catch (MsalUiRequiredException)
            {
                result = await client.AcquireTokenInteractive(scopes).ExecuteAsync(cancellationToken);
            }

            return new AuthToken { AccessToken = result.AccessToken, ExpirationDate = result.ExpiresOn.LocalDateTime };
        }
        catch (Exception ex)
        {
            return new AuthToken { ErrorMessage = ex.Message, Exception = ex };
        }
    }

    public async Task<bool> LogoutAsync(CancellationToken cancellationToken)
    {
        try
        {
            var client = GetClient(LoadConfig());
            foreach (var account in await client.GetAccountsAsync())
            {
                await client.RemoveAsync(account);
            }

            return true;
        }
        catch
        {
            return false;
        }
    }

    private B2CConfig LoadConfig()
    {
        return _getConfig() ?? throw new InvalidOperationException("Auth config is null.");
    }

    /// <summary>
    /// One MSAL client is kept per configuration; a changed configuration gets a new one.
    /// </summary>
    private IPublicClientApplication GetClient(B2CConfig config)
    {
        if (_client == null || !B2CConfig.Comparer.Equals(_clientFor, config))
        {
            var authority = $"{config.Instance?.TrimEnd('/')}/tfp/{config.Domain}/{config.SignUpSignInPolicyId}";
            _client = PublicClientApplicationBuilder.Create(config.AppClientId)
                                                    .WithB2CAuthority(authority)
                                                    .WithRedirectUri(config.RedirectUri)
                                                    .Build();
            _clientFor = config;
        }

        return _client;
    }
}
