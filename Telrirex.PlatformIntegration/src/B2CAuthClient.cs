/*
 * Gets user access tokens for a B2C sign-in through an MSAL public client application and signs
 * the user out again. AcquireTokenAsync goes through GetTokenInternalAsync, which builds one
 * client on first use and keeps it in myClient. It then tries the silent path, the interactive
 * system-browser path, or the silent path falling back to interactive, depending on the requested
 * behaviour. When Variables.CacheTokenLocally is set, the client's token cache is loaded from and
 * saved to a local folder through hooks that use one static key and lock shared by every instance.
 * Variables must be set before any token or logout call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelviZa.Stelvio.Auth.Client.B2C;
using SelviZa.Stelvio.Auth.Common;
using IdentityModel;
using Telrirex.PlatformIntegration.Models.Authentication;
using Telrirex.PlatformIntegration.Models.Configs;
using GartaDex;

namespace Telrirex.PlatformIntegration
{
    public class B2CAuthClient : IAuthClient
    {
        private readonly AuthClientInitializeConfig myClientConfig = new AuthClientInitializeConfig();
        /// <summary>
        /// Keyed by CreateConfigKey of a B2CConfig; LogoutAsync looks a client up here before
        /// falling back to myClient.
        /// </summary>
        private readonly ConcurrentDictionary<int, Microsoft.Identity.Client.IPublicClientApplication> myClients = new ConcurrentDictionary<int, Microsoft.Identity.Client.IPublicClientApplication>();
        private readonly SystemBrowserSignInMethod mySignInMethod = new SystemBrowserSignInMethod();
        private readonly PlatformSignInAuth myAuthHelper = new PlatformSignInAuth();
        /// <summary>
        /// Set on the first GetTokenInternalAsync call and reused afterwards; LogoutAsync also
        /// falls back to it.
        /// </summary>
        private Microsoft.Identity.Client.IPublicClientApplication myClient = null;
        private readonly GetB2CConfigDelegate myGetB2CConfigCallback = null;

        /// <summary>
        /// Callback to get a B2C configuration.
        /// </summary>
        public delegate B2CConfig GetB2CConfigDelegate();

        public B2CAuthClient(GetB2CConfigDelegate getB2CConfigCallback)
        {
            // Rejecting null here lets LoadConfig invoke the callback without its own null check.
            myGetB2CConfigCallback = getB2CConfigCallback ?? throw new ArgumentNullException(nameof(getB2CConfigCallback));
        }
        public ICloudConfigurationVariables Variables { get; set; }
        /// <summary>
        /// Hands the internal config object to the caller's delegate so it can be changed in place.
        /// </summary>
        public void Initialize(Action<AuthClientInitializeConfig> configureConfig)
        {
            configureConfig(myClientConfig);
        }

        public async Task<AuthToken> AcquireTokenAsync(CancellationToken cancellationToken)
        {
            try
            {
                // Every exception, including cancellation, ends up in the returned AuthToken's
                // ErrorMessage and Exception rather than being thrown.
                Microsoft.Identity.Client.AuthenticationResult authenticationResult = await GetTokenInternalAsync(cancellationToken);
                return new AuthToken()
                {
                    AccessToken = authenticationResult.AccessToken,
                    ExpirationDate = authenticationResult.ExpiresOn.LocalDateTime
                };
            }
            catch (Exception ex)
            {
                return new AuthToken()
                {
                    ErrorMessage = ex.Message,
                    Exception = ex
                };
            }
        }

        public async Task<bool> LogoutAsync(CancellationToken cancellationToken)
        {
            try
            {
                var config = LoadConfig();
                var configKey = CreateConfigKey(config);
                // Accounts are removed from the client stored under this config's key, or else from
                // the client used for sign-in; if neither exists, only the browser sign-out runs.
                if (myClients.TryGetValue(configKey, out var client) || (client = myClient) != null)
                {
                    var accounts = (await client.GetAccountsAsync()).ToList();
                    foreach (var account in accounts)
                    {
                        await client.RemoveAsync(account);
                    }
                }

                // The panel URL is cut just before its first "secure", so a URL of the form prefix
                // + "secure/..." yields prefix. If "secure" is absent, IndexOf gives -1 and
                // Substring throws, which turns into a false result.
                await mySignInMethod.LogoutFromBrowserAsync(config, Variables.PanelUrl.Substring(0, Variables.PanelUrl.IndexOf("secure")));

                return true;
            }
            catch
            {
                // Config load failures, account removal errors and browser sign-out errors all end
                // up here as false.
                return false;
            }
        }

        /// <summary>
        /// Static, so all instances and all clients read and write the same cache entry.
        /// </summary>
        private static string StorageKey = "default";
        private static readonly object myStorageLock = new object();
        private static readonly SemaphoreSlim myTokenCacheSemaphore = new SemaphoreSlim(1, 1);

        public string Product { get; set; }
        public static string LogoutRedirectUrl { get; set; }

        /// <summary>
        /// Configs the comparer treats as equal share a key, and so do distinct configs whose hash
        /// codes collide.
        /// </summary>
        private static int CreateConfigKey(B2CConfig config)
        {
            return B2CConfig.Comparer.GetHashCode(config);
        }

        /// <summary>
        /// Returns an empty string when the system reports no local application data folder.
        /// </summary>
        private string GetTokenStoragePath()
        {
            var path = string.Empty;
            var userPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            if (!string.IsNullOrEmpty(userPath))
            {
                path = System.IO.Path.Combine(userPath, "ExampleVendor");
            }

            return path;
        }

        private Microsoft.Identity.Client.IPublicClientApplication GetOrCreateClient()
        {
            // If myClient already exists, it is returned, but the cache hooks are still attached
            // to it again below.
            var client = myClient ?? myAuthHelper.CreateClientBuilder(Variables.ClientId, Variables.LoginUrl, Variables.RedirectUri).Build();
            if (Variables.CacheTokenLocally)
            {
                var storagePath = GetTokenStoragePath();
                // The token cache is stored as files under the directory from GetTokenStoragePath.
                var clientStorage = new FileSystemAuthClientStorage(new System.IO.Abstractions.FileSystem().DirectoryInfo.FromDirectoryName(storagePath));
                PersistClientToken(client, clientStorage);
            }
            return client;
        }
        /// <summary>
        /// Runs the helper's interactive call inside the system-browser sign-in method. The result
        /// is marked false, while silent results are marked true.
        /// </summary>
        private async Task<JetAuthenticationResult> GetTokenInteractiveAsync(Microsoft.Identity.Client.IPublicClientApplication client, CancellationToken cancellationToken, IEnumerable<string> scopes = null)
        {
            // With no scopes given, the interactive call uses Variables.UserLoginScopes.
            var authenticationResult = await mySignInMethod.AcquireTokenInteractiveAsync((token) => myAuthHelper.GetTokenInteractiveAsync(client, Variables.ProductName, scopes ?? Variables.UserLoginScopes, token), cancellationToken);
            return new JetAuthenticationResult(false, authenticationResult);

        }
        /// <summary>
        /// AlwaysInteractive skips the silent attempt. Every other behaviour goes to
        /// GetTokenSilentAsync, which decides whether to fall back to interactive sign-in.
        /// </summary>
        public async Task<JetAuthenticationResult> GetTokenInternalAsync(CancellationToken cancellationToken, IEnumerable<string> scopes = null, bool forceRefresh = false, AzureAdAuthenticationBehavior authenticationBehavior = AzureAdAuthenticationBehavior.SilentThenInteractive, bool isReportsCenter = false)
        {
            myClient = myClient ?? GetOrCreateClient();
            JetAuthenticationResult jetAuthenticationResult;
            if (authenticationBehavior == AzureAdAuthenticationBehavior.AlwaysInteractive)
            {
                jetAuthenticationResult = await GetTokenInteractiveAsync(myClient, cancellationToken, scopes);
            }
            else
            {
                jetAuthenticationResult = await GetTokenSilentAsync(myClient, cancellationToken, scopes, forceRefresh, authenticationBehavior, isReportsCenter);
            }

            return jetAuthenticationResult;
        }

        private async Task<JetAuthenticationResult> GetTokenSilentAsync(Microsoft.Identity.Client.IPublicClientApplication client, CancellationToken cancellationToken, IEnumerable<string> scopes = null, bool forceRefresh = false, AzureAdAuthenticationBehavior authenticationBehavior = AzureAdAuthenticationBehavior.SilentThenInteractive, bool isReportsCenter = false)
        {
            // isReportsCenter only changes the product name sent on the silent call; an
            // interactive fallback still uses ProductName.
            var productName = isReportsCenter ? Variables.AngleProfessionalProductName : Variables.ProductName;

            if (scopes == null)
                scopes = Variables.UserLoginScopes;
            try
            {
                var authenticationResult = await myAuthHelper.GetTokenSilentAsync(client, productName, scopes, forceRefresh, cancellationToken);
                if (authenticationResult != null)
                    return new JetAuthenticationResult(true, authenticationResult);
            }
            catch (Microsoft.Identity.Client.MsalUiRequiredException)
            {
                // Only MsalUiRequiredException is handled. Any other exception from the silent
                // call reaches the caller under every behaviour.
                if (authenticationBehavior == AzureAdAuthenticationBehavior.OnlySilent)
                    throw;
            }

            // Reached when the silent call returned null or needed UI; with OnlySilent a null
            // silent result yields null here rather than an exception. The interactive retry
            // uses the same scopes as the silent attempt.
            return authenticationBehavior != AzureAdAuthenticationBehavior.OnlySilent
                    ? await GetTokenInteractiveAsync(client, cancellationToken, scopes) : null;
        }

        private B2CConfig LoadConfig()
        {
            try
            {
                // A null result throws inside the try, so callers see "Failed to get auth config."
                // with "Auth config is null." as the inner exception.
                var config = myGetB2CConfigCallback();
                if (config == null)
                {
                    throw new InvalidOperationException("Auth config is null.");
                }

                return config;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Failed to get auth config.", ex);
            }
        }

        /// <summary>
        /// Attaches MSAL cache hooks: before each cache access the stored bytes are loaded, and
        /// after an access that changed the cache they are written back.
        /// </summary>
        private void PersistClientToken(Microsoft.Identity.Client.IPublicClientApplication client, IAuthClientStorage clientStorage)
        {
            if (clientStorage == null)
                return;

            client.UserTokenCache.SetBeforeAccess((args) =>
            {
                var cacheKey = StorageKey;
                var storage = clientStorage;
 
                // When nothing is stored yet, the in-memory cache is left as it is.
                if (storage.Exists(cacheKey))
                {
                    // NOTE: MSAL has an implementation of a locking mechanism, but it's not well documented. We will
                    //       implement a lock here since the storage mechanism is ours and we can't be certain of MSAL's behaviour.
                    lock (myStorageLock)
                    {
                        args.TokenCache.DeserializeMsalV3(storage.ReadAllBytes(cacheKey));
                    }
                }
            });

            // Saves in the same MSAL v3 format that the before-access hook reads back.
            client.UserTokenCache.SetAfterAccess((args) =>
            {
                var cacheKey = StorageKey;
                var storage = clientStorage;

                // if the access operation resulted in a cache update
                if (args.HasStateChanged)
                {
                    // NOTE: MSAL has an implementation of a locking mechanism, but it's not well documented. We will
                    //       implement a lock here since the storage mechanism is ours and we can't be certain of MSAL's behaviour.
                    lock (myStorageLock)
                    {    
                        storage.WriteAllBytes(cacheKey, args.TokenCache.SerializeMsalV3());                        
                    }
                }
            });
        }
    }
}
