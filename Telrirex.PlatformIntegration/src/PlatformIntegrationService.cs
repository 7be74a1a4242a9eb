/*
 * Wraps the cloud platform's authentication service, product API repository and configuration into
 * one process-wide singleton that answers questions about users, licenses, permissions, connector
 * SKUs and access tokens. Many lookups follow one path: get an authentication result, validate the
 * request, call the product API repository, then keep the response in a shared in-memory cache for
 * at most 300 seconds. The authentication result comes as the application with client credentials,
 * as the signed-in user with silent-then-interactive login, or from a B2C refresh token.
 * Synchronous entry points block on async calls through Task.Run(...).Result and share one
 * CancellationTokenSource field, which each call replaces with a fresh timeout. ValidateResponse
 * turns gRPC failures into platform exceptions by matching text in the error message. Logout
 * clears the cache, the user token and the saved B2C token file.
 */
using CloudPlatform.Licensing.API.Generated.V1;
using Grpc.Core;
using Grpc.Net.Client;
using Grpc.Net.Client.Web;
using IdentityModel.Client;
using SelviZa.Stelvio.Auth.Client.B2C;
using SelviZa.Stelvio.Auth.Common;
using Telrirex.PlatformIntegration.Authentication;
using Telrirex.PlatformIntegration.Models;
using Telrirex.PlatformIntegration.Models.Authentication;
using Telrirex.PlatformIntegration.Models.Configs;
using Telrirex.PlatformIntegration.Models.ProductApi;
using Telrirex.PlatformIntegration.Repositories;
using GartaDex;
using GartaDex.Resources;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Reflection;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;

namespace Telrirex.PlatformIntegration
{
    /// <summary>
    /// "PlatformService" for all Platform interaction, e.g. products, users, licenses, and user
    /// configuration variables
    /// </summary>
    /// <seealso cref="Jet.PlatformIntegration.IPlatformService" />
    public class PlatformIntegrationService : IPlatformService
    {
        #region Members

        /// <summary>
        /// Collaborators come from the private constructor, which builds a default for each one
        /// passed as null; every platform call in this class goes through them.
        /// </summary>
        private readonly ICloudAuthentication myAuthenticationService;
        private readonly IProductApiRepository myProductApiRepository;
        private readonly ICloudConfigurationVariables myConfigurationVariables;
        /// <summary>
        /// Replaced with a new source carrying a myTimeout-second deadline at the start of each
        /// call that needs one, so a later call cancels under its own deadline rather than an older
        /// one.
        /// </summary>
        private CancellationTokenSource myCts;
        /// <summary>
        /// Effective timeout in seconds, fixed at construction; it is never zero or negative.
        /// </summary>
        private readonly int myTimeout;
        /// <summary>
        /// Not readonly because Logout swaps in a brand-new cache instead of removing entries one
        /// by one.
        /// </summary>
        private IMemoryCache myPlatformCache;
        /// <summary>
        /// Keys for cache entries. Most are used as they stand, so one entry serves every caller
        /// until it expires. The users keys get organization, token or credential values appended.
        /// </summary>
        private const string GetMappedConnectorsCacheKey = "getMappedConnectors";
        private const string GetMappedConnectorsS2SCacheKey = "getMappedConnectorsS2S";
        private const string GetMappedConnectorsS2SB2CCacheKey = "getMappedConnectorsS2SB2C";
        private const string GetUsersS2SCacheKey = "getUsersS2S";
        private const string GetUsersCacheKey = "getUsers";
        private const string GetApplicationLicensesS2SCacheKey = "getApplicationLicensesS2S";
        private const string GetApplicationLicensesCacheKey = "getApplicationLicenses";
        private const string GetLicenseInformationCacheKey = "getLicenseInformation";
        /// <summary>
        /// Key under which GetCurrentCloudUser keeps the user parsed from the sign-in claims.
        /// </summary>
        private const string GetCloudUser = "getCloudUser";
        private const string GetValidToken = "getValidToken";

        #endregion Members



        #region Configuration Variables


        /// <summary>
        /// The URL for app registration
        /// </summary>
        public string AppRegistrationUrl => myConfigurationVariables.AppRegistrationUrl;

        /// <summary>
        /// The URL for user maintenance
        /// </summary>
        public string UserMaintenanceUrl => myConfigurationVariables.UserMaintenanceUrl;

        /// <summary>
        /// The URL for the AI Connector
        /// </summary>
        public string AiUrl => myConfigurationVariables.AiUrl;

        /// <summary>
        /// The URL for AI Analyst
        /// </summary>
        public string AiAnalystUrl => myConfigurationVariables.AiAnalystUrl;
        public string AiReportAssistUrl => myConfigurationVariables.AiReportAssistUrl;

        /// <summary>
        /// The URL for Reports Online data source configuration
        /// </summary>
        public string BelroTiaOnlineDataSourceUrl => myConfigurationVariables.BelroTiaOnlineDataSourceUrl;

        /// <summary>
        /// The URL for Access Reports Center
        /// </summary>
        public string AccessReportCenterURL => myConfigurationVariables.AccessReportsCenterUrl;

        /// <summary>
        /// The URL for Angles Professional
        /// </summary>
        public string AnglesProfessionalUrl => myConfigurationVariables.AnglesProfessionalUrl;

        public string AccessReportCenterReportsPageUrl => myConfigurationVariables.AccessReportsCenterReportsPageUrl;

        /// <summary>
        /// Null until CurrentUserLicenseStatus sets it from the claims, and read as false while
        /// null; Logout sets it back to false.
        /// </summary>
        public bool FlaggedForReportsCenter => myFlaggedForReportsCenter.GetValueOrDefault();
        private bool? myFlaggedForReportsCenter
        {
            get; set;
        }

        #endregion



        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static PlatformIntegrationService Instance { get; } = new PlatformIntegrationService();



        /// <summary>
        /// Prevents a default instance of the <see cref="PlatformIntegrationService"/> class from being created.
        /// </summary>
        private PlatformIntegrationService() : this(null, null, null, null) { }
        /// <summary>
        /// Path returned by the logger's Init. It stays empty when logging is off or the log path
        /// is denied, and every log call in this class passes it as it stands.
        /// </summary>
        private string myLogfile = string.Empty;

        private PlatformIntegrationService(ICloudConfigurationVariables configurationVariables, ICloudAuthentication authenticationService, IProductApiRepository productApiRepository, IMemoryCache platformCache)
        {
            // Adds TLS 1.2 and 1.3 to the process-wide protocol set with a bitwise OR, so flags
            // already enabled elsewhere in the process are kept.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            
            // The configuration is resolved first because the default authentication service and
            // repository are both built from it. The singleton passes null for all four arguments,
            // so it uses these defaults.
            myConfigurationVariables = configurationVariables ?? new PlatformEnvironment(new FileCloudConfigurationVariables(s => s));
            
            myAuthenticationService = authenticationService ?? new AzureB2CAuthentication(myConfigurationVariables);
            myProductApiRepository = productApiRepository ?? new ProductApiRepository(myConfigurationVariables);
            myPlatformCache = platformCache ?? new MemoryCache(new MemoryCacheOptions());
            // A non-positive configured timeout becomes 120 seconds: Timeout 0 or -5 gives 120,
            // while Timeout 30 gives 30.
            myTimeout = myConfigurationVariables.Timeout <= 0 ? 120 : myConfigurationVariables.Timeout;
            
            // Runs after myTimeout is set because InitPlatformLogging prints that effective value
            // instead of the configured one.
            if (myConfigurationVariables.Logging)
                InitPlatformLogging();
        }

        public async Task<bool> Logout()
        {
            // Signs out locally and then at the B2C service. It resets the reports-center flag,
            // drops the in-memory user token, discards every cached response, deletes the saved
            // token file, then calls the B2C client's logout with settings taken from
            // configuration.
            myFlaggedForReportsCenter = false;
            myAuthenticationService.InvalidateUserToken();
            // A fresh cache instance also removes entries with composite keys such as
            // getUsers:<org>:<token>:..., which a removal by fixed key would miss.
            myPlatformCache = new MemoryCache(new MemoryCacheOptions());
            // Fixed location of the saved B2C token cache under the user's local application data
            // folder; it must go too, or the next silent login could reuse it.
            var cachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"selviza", @"default.b2c-cache");

            if (File.Exists(cachePath))
            {
                File.Delete(cachePath); //saved b2c cache needs to be clear too 
            }

            var config = new B2CConfig
            {
                AppClientId = myConfigurationVariables.ClientId,
                Domain = myConfigurationVariables.TenantId,
                Instance = myConfigurationVariables.Instance,
                RedirectUri = myConfigurationVariables.RedirectUri,
                Scopes = myConfigurationVariables.UserLoginScopes.ToList(),
                SignUpSignInPolicyId = myConfigurationVariables.Policy,
            };

            var client = new B2CAuthClient(() => config)
            {
                Variables = myConfigurationVariables
            };
            // Runs with CancellationToken.None, so it is not bound to myTimeout; the returned bool
            // is whatever the B2C client reports.
            return await client.LogoutAsync(CancellationToken.None);
        }



        /// <summary>
        /// Retrieves environment user information, e.g. email, name, if they have licenses, etc.
        /// </summary>
        /// <returns></returns>
        public async Task<GetUsersResponse> GetUsersAsync(int organizationId, CancellationToken cancellationToken = default, string clientId = "", string tenantId = "", string secret = "")
        {
            // Application-credential entry point. It authenticates as the app with the caller's
            // client id, tenant and secret, and on failure returns a response built from the auth
            // result without calling the product API. On success it hands off to the request-based
            // overload, which adds validation and caching.
            JetLogger.Instance.Log(myLogfile, "Entered GetUsersAsync-AsApp");

            var authResult = await myAuthenticationService.AuthenticateAsApplication(false, cancellationToken, clientId, tenantId, secret);

            if(authResult.HasErrors)
            {
                JetLogger.Instance.Log(myLogfile, $"GetUsersAsync-AsApp error: {authResult.ErrorMessage}");
                return new GetUsersResponse(authResult);
            }

            JetLogger.Instance.Log(myLogfile, "Exiting GetUsersAsync-AsApp");

            return await GetUsersAsync(new GetUsersRequest(authResult.AuthenticationResult, organizationId), cancellationToken);

        }

        /// <summary>
        /// Gets users with license info.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<GetUsersResponse> GetUsersAsync(GetUsersRequest request, CancellationToken cancellationToken = default)
        {
            JetLogger.Instance.Log(myLogfile, "Entered GetUsersAsync");

            // The key combines organization id, auth-result token and raw access token, e.g. org
            // 42 with only an auth result gives getUsers:42:<token>: with an empty last part. A
            // different token therefore gets a separate entry.
            var usersCacheKey = $"{GetUsersCacheKey}:{request?.OrganizationId}:{request?.AuthenticationResult?.AccessToken}:{request?.AccessToken}";
            if(myPlatformCache.TryGetValue(usersCacheKey, out GetUsersResponse cachedResponse))
            {
                JetLogger.Instance.Log(myLogfile, "Retrieved GetUsersAsync from cache");
                return cachedResponse;
            }

            // TryGetValue leaves the variable null on a miss, so a new response object is created
            // here on every miss.
            cachedResponse = cachedResponse ?? new GetUsersResponse();

            // ValidateRequest writes its error into this same response, so a null request, or one
            // with neither token, comes back with HasErrors set and is not cached.
            if (!ValidateRequest(request, cachedResponse))
                return cachedResponse;

            // Repository failures are recorded on the response instead of thrown, so callers must
            // check HasErrors.
            try
            {
                cachedResponse.Users = await myProductApiRepository.GetUsers(request, cancellationToken);
            }
            catch (Exception ex)
            {
                cachedResponse.HasErrors = true;
                cachedResponse.Exception = ex;
                cachedResponse.ErrorMessage = $"Error while trying to get users from Product API. Error: {ex.Message}";
                JetLogger.Instance.Log(myLogfile, $"GetUsersAsync error: {cachedResponse.ErrorMessage}");
            }

            // Only successful responses are cached, so a failed lookup is retried on the next
            // call.
            if (!cachedResponse.HasErrors)
            {
                // The entry expires after 60 seconds without a read, and in any case 300 seconds
                // after it was stored. For example, read every 30 seconds, it still drops at 300.
                // SetSize only counts against a cache created with a SizeLimit, which the default
                // cache built in the constructor does not set.
                var cacheEntryOptions = new MemoryCacheEntryOptions()
                    .SetSlidingExpiration(TimeSpan.FromSeconds(60))
                    .SetAbsoluteExpiration(TimeSpan.FromSeconds(300))
                    .SetPriority(CacheItemPriority.Normal)
                    .SetSize(1024);

                myPlatformCache.Set(usersCacheKey, cachedResponse, cacheEntryOptions);
            }

            JetLogger.Instance.Log(myLogfile, "Exiting GetUsersAsync");
            return cachedResponse;
        }

        /// <summary>
        /// New method to get permissions - using as App authentication
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="userId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<GetUserPermissionsResponse> GetUserPermissionsAsync(int organizationId, int userId, CancellationToken cancellationToken = default)
        {
            // Same application-credential path as the first GetUsersAsync overload, except that it
            // passes empty strings for client id, tenant and secret instead of caller values.
            JetLogger.Instance.Log(myLogfile, "Entered GetUserPermissionsAsync-AsApp");

            var authResult = await myAuthenticationService.AuthenticateAsApplication(false, cancellationToken, "", "", "");

            if (authResult.HasErrors)
            {
                JetLogger.Instance.Log(myLogfile, $"GetUserPermissionsAsync-AsApp error: {authResult.ErrorMessage}");
                return new GetUserPermissionsResponse(authResult);
            }

            JetLogger.Instance.Log(myLogfile, "Exiting GetUserPermissionsAsync-AsApp");

            return await GetUserPermissionsAsync(new GetUserPermissionsRequest(authResult.AuthenticationResult, organizationId, userId), cancellationToken);

        }

        /// <summary>
        /// Get user permissions.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<GetUserPermissionsResponse> GetUserPermissionsAsync(GetUserPermissionsRequest request, CancellationToken cancellationToken = default)
        {
            // No caching here: every call with a valid request reaches the product API.
            JetLogger.Instance.Log(myLogfile, "Entered GetUserPermissionsAsync");

            var response = new GetUserPermissionsResponse();

            if (!ValidateRequest(request, response))
                return response;

            // As with users, a repository exception becomes HasErrors, Exception and ErrorMessage
            // on the returned response.
            try
            {
                response.Permissions = await myProductApiRepository.GetUserPermissions(request, cancellationToken);
            }
            catch (Exception ex)
            {
                response.HasErrors = true;
                response.Exception = ex;
                response.ErrorMessage = $"Error while trying to get user permissions from Product API. Error: {ex.Message}";
                JetLogger.Instance.Log(myLogfile, $"GetUserPermissionsAsync error: {response.ErrorMessage}");
            }

            JetLogger.Instance.Log(myLogfile, "Exiting GetUserPermissionsAsync");
            return response;
        }


        /// <summary>
        /// Gets the application licenses asynchronous.
        /// </summary>
        /// <param name="organizationId">The organization identifier.</param>
        /// <param name="productName">Name of the product.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public async Task<GetApplicationLicensesResponse> GetApplicationLicensesAsync(int organizationId = 0, string productName = "Jet", CancellationToken cancellationToken = default, string clientId = "", string tenantId = "", string secret = "", string refreshToken = "")
        {
            JetLogger.Instance.Log(myLogfile, "Entered GetApplicationLicensesAsync-AsApp");
            // The S2S result is stored under one fixed key, so within its lifetime a call with
            // another organization, product or credential set gets the first stored response.
            if (myPlatformCache.TryGetValue(GetApplicationLicensesS2SCacheKey, out GetApplicationLicensesResponse cachedResponse))
            {
                JetLogger.Instance.Log(myLogfile, "Retrieved GetApplicationLicensesAsync-AsApp from cache");
                return cachedResponse;
            }

            GetApplicationLicensesRequest request;
            // There are two ways to authorize. With no refresh token it authenticates as the
            // application; with one it trades the token for a B2C user access token and sends that
            // token in place of an auth result.
            if (string.IsNullOrEmpty(refreshToken))
            {
                var authResult = await myAuthenticationService.AuthenticateAsApplication(false, cancellationToken, clientId, tenantId, secret);
                if (authResult.HasErrors)
                {
                    JetLogger.Instance.Log(myLogfile, $"GetApplicationLicenses-AsApp error: {authResult.ErrorMessage}");
                    return new GetApplicationLicensesResponse(authResult);
                }

                request = new GetApplicationLicensesRequest(authResult.AuthenticationResult, organizationId, productName, "");
            }
            else
            {
                // RequestUserAccessTokenB2CAsync returns an empty string on failure. The inner
                // overload's ValidateRequest then reports the request as lacking a token, with an
                // ArgumentException.
                var accessToken = await RequestUserAccessTokenB2CAsync(refreshToken);
                request = new GetApplicationLicensesRequest(null, organizationId, productName, accessToken);
            }

            // The inner overload keeps its own fixed-key cache, so an entry there answers this
            // call too even after the outer entry has expired.
            cachedResponse = await GetApplicationLicensesAsync(request);
            var cacheEntryOptions2 = new MemoryCacheEntryOptions()
                   .SetSlidingExpiration(TimeSpan.FromSeconds(60))
                   .SetAbsoluteExpiration(TimeSpan.FromSeconds(300))
                   .SetPriority(CacheItemPriority.Normal)
                   .SetSize(1024);

            // Stored whether or not the response has errors, so an error result is served from
            // cache for up to 300 seconds.
            myPlatformCache.Set(GetApplicationLicensesS2SCacheKey, cachedResponse, cacheEntryOptions2);

            JetLogger.Instance.Log(myLogfile, "Exiting GetApplicationLicensesAsync-AsApp");

            return cachedResponse;
        }

        /// <summary>
        /// Gets the application products asynchronous.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public async Task<GetApplicationLicensesResponse> GetApplicationLicensesAsync(GetApplicationLicensesRequest request, CancellationToken cancellationToken = default)
        {
            JetLogger.Instance.Log(myLogfile, "Entered GetApplicationLicensesAsync");

            // The fixed key ignores the request's organization, product and token, so any request
            // within the entry's lifetime gets the stored response.
            if (myPlatformCache.TryGetValue(GetApplicationLicensesCacheKey, out GetApplicationLicensesResponse cachedResponse))
            {
                JetLogger.Instance.Log(myLogfile, "Retrieved GetApplicationLicensesAsync from cache");
                return cachedResponse;
            }

            cachedResponse = cachedResponse ?? new GetApplicationLicensesResponse();

            // A request that fails validation returns before the caching below, so only requests
            // that reached the repository are stored.
            if (!ValidateRequest(request, cachedResponse))
                return cachedResponse;

            try
            {
                cachedResponse.Licenses = await myProductApiRepository.GetApplicationLicenses(request, cancellationToken);
            }
            catch (Exception ex)
            {
                cachedResponse.HasErrors = true;
                cachedResponse.Exception = ex;
                cachedResponse.ErrorMessage = $"Error while trying to get application licenses from Product API. Error: {ex.Message}";
                JetLogger.Instance.Log(myLogfile, $"GetApplicationLicensesAsync error: {cachedResponse.ErrorMessage}");
            }
            // Unlike GetUsersAsync, this also caches a response whose repository call threw.
            var cacheEntryOptions = new MemoryCacheEntryOptions()
                  .SetSlidingExpiration(TimeSpan.FromSeconds(60))
                  .SetAbsoluteExpiration(TimeSpan.FromSeconds(300))
                  .SetPriority(CacheItemPriority.Normal)
                  .SetSize(1024);

            myPlatformCache.Set(GetApplicationLicensesCacheKey, cachedResponse, cacheEntryOptions);
            JetLogger.Instance.Log(myLogfile, "Exiting GetApplicationLicensesAsync");
            return cachedResponse;
        }

        /// <summary>
        /// Lists the mapped connectors.
        /// </summary>
        public async Task<PlatformConnectorHelper> GetMappedConnectorsAsync(string clientId, string tenantId, string secret, int organizationId = 0, string refreshToken = "")
        {
            // Builds the connector helper for application or refresh-token callers. It fetches
            // application licenses for the configured product name, uppercases each component name
            // and passes the list to MapSKUs. It returns null when the license response has
            // errors, and returns the uncached helper when anything throws, so only a completed
            // mapping is stored.
            JetLogger.Instance.Log(myLogfile, "Entered GetMappedConnectorsAsync");
            if (myPlatformCache.TryGetValue(GetMappedConnectorsS2SB2CCacheKey, out PlatformConnectorHelper cachedPlatformConnector))
            {
                JetLogger.Instance.Log(myLogfile, "Retrieved GetMappedConnectorsAsync from cache");
                return cachedPlatformConnector;
            }

            cachedPlatformConnector = cachedPlatformConnector ?? new PlatformConnectorHelper();
            var componentNames = new List<string>();

            // A fresh myTimeout-second deadline; its token is what can cancel the license lookup
            // below.
            myCts = new CancellationTokenSource(TimeSpan.FromSeconds(myTimeout));

            try
            {
                var getAppLicensesResult = await GetApplicationLicensesAsync(organizationId, myConfigurationVariables.ProductName, myCts.Token, clientId, tenantId, secret, refreshToken);

                if(getAppLicensesResult.HasErrors)
                {
                    JetLogger.Instance.Log(myLogfile, $"GetMappedConnectorsAsync error: {getAppLicensesResult.ErrorMessage}");
                    return null;
                }
                ValidateResponse(getAppLicensesResult);

                // A null license or component name adds a null entry rather than being skipped;
                // e.g. components "bc" and null give ["BC", null].
                getAppLicensesResult.Licenses.ForEach(s => componentNames.Add(s?.ComponentName?.ToUpper()));

                cachedPlatformConnector.MapSKUs(componentNames);
            }
            catch (Exception ex)
            {
                // The helper is returned as far as it got but not cached, so the next call tries
                // the whole lookup again.
                JetLogger.Instance.Log(myLogfile, $"ListMappedConnectors error: {ex.Message}");
                return cachedPlatformConnector;
            }
            var cacheEntryOptions = new MemoryCacheEntryOptions()
               .SetSlidingExpiration(TimeSpan.FromSeconds(60))
               .SetAbsoluteExpiration(TimeSpan.FromSeconds(300))
               .SetPriority(CacheItemPriority.Normal)
               .SetSize(1024);

            myPlatformCache.Set(GetMappedConnectorsS2SB2CCacheKey, cachedPlatformConnector, cacheEntryOptions);
            JetLogger.Instance.Log(myLogfile, "Exiting ListMappedConnectors");
            return cachedPlatformConnector;
        }

        /// <summary>
        /// Lists the mapped connectors.
        /// </summary>
        public PlatformConnectorHelper ListMappedConnectors()
        {
            // Synchronous counterpart for the signed-in user. It authenticates silently then
            // interactively, copies organization claims and the user's email into the helper, then
            // blocks on the license lookup and maps the component names.
            JetLogger.Instance.Log(myLogfile, "Entered ListMappedConnectors");
            if (myPlatformCache.TryGetValue(GetMappedConnectorsCacheKey, out PlatformConnectorHelper cachedPlatformConnector))
            {
                JetLogger.Instance.Log(myLogfile, "Retrieved ListMappedConnectors from cache");
                return cachedPlatformConnector;
            }

            cachedPlatformConnector = cachedPlatformConnector ?? new PlatformConnectorHelper();
            var componentNames = new List<string>();

            myCts = new CancellationTokenSource(TimeSpan.FromSeconds(myTimeout));

            try
            {
                // The call replaces myCts with its own deadline, and the token read further down
                // comes from that new source.
                var authResult = GetUserAuthenticationResponseResult(out CloudUser cloudUser);

                // FirstOrDefault leaves a property null when its claim is missing. A missing auth
                // result or cloud user throws NullReferenceException here, and the catch below
                // then returns the partly filled helper.
                cachedPlatformConnector.HomeOrg = authResult.AuthenticationResult.ClaimsPrincipal.Claims.FirstOrDefault(u => u.Type == "homeOrganizationName")?.Value;
                cachedPlatformConnector.Org = authResult.AuthenticationResult.ClaimsPrincipal.Claims.FirstOrDefault(u => u.Type == "organizationName")?.Value;
                cachedPlatformConnector.OrgId = authResult.AuthenticationResult.ClaimsPrincipal.Claims.FirstOrDefault(u => u.Type == "organizationId")?.Value;
                cachedPlatformConnector.UserEmail = cloudUser.Email;

                // Task.Run(...).Result blocks this thread on the async call, and exceptions arrive
                // wrapped in an AggregateException that the catch below handles. The organization
                // id falls back to 0 when the auth result has no user.
                var licenseResult = Task.Run(async () => { return await GetApplicationLicensesAsync(new GetApplicationLicensesRequest(authResult?.AuthenticationResult, authResult?.User?.OrganizationId ?? default, myConfigurationVariables.ProductName, ""), myCts.Token); }).Result;
                
                // Passing the already parsed user lets ValidateResponse name that user in a
                // permission-denied message.
                ValidateResponse(licenseResult, cloudUser);

                licenseResult.Licenses.ForEach(s => componentNames.Add(s?.ComponentName?.ToUpper()));

                cachedPlatformConnector.MapSKUs(componentNames);
            }
            catch (Exception ex)
            {
                JetLogger.Instance.Log(myLogfile, $"ListMappedConnectors error: {ex.Message}");
                return cachedPlatformConnector;
            }
            var cacheEntryOptions = new MemoryCacheEntryOptions()
               .SetSlidingExpiration(TimeSpan.FromSeconds(60))
               .SetAbsoluteExpiration(TimeSpan.FromSeconds(300))
               .SetPriority(CacheItemPriority.Normal)
               .SetSize(1024);

            // Kept under its own key, separate from the entry GetMappedConnectorsAsync stores for
            // application callers.
            myPlatformCache.Set(GetMappedConnectorsCacheKey, cachedPlatformConnector, cacheEntryOptions);
            JetLogger.Instance.Log(myLogfile, "Exiting ListMappedConnectors");
            return cachedPlatformConnector;
        }


        /// <summary>
        /// Gets the platform org.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="PlatformTimeoutException"></exception>
        /// <exception cref="PlatformNoActiveInternetConnectionException"></exception>
        /// <exception cref="PlatformPermissionDeniedException"></exception>
        /// <exception cref="PlatformUnexpectedException"></exception>
        public UserAuthenticationResponse GetPlatformOrg()
        {
            // Runs the full user authentication and validation and drops the parsed user, so it
            // can throw whatever GetUserAuthenticationResponseResult throws.
            return GetUserAuthenticationResponseResult(out _);
        }

        /// <summary>
        /// Determines user license status using license API.
        /// 0: Unlicensed, 1: Viewer, 2: Designer.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="PlatformTimeoutException"></exception>
        /// <exception cref="PlatformNoActiveInternetConnectionException"></exception>
        /// <exception cref="PlatformPermissionDeniedException"></exception>
        /// <exception cref="PlatformUnexpectedException"></exception>
        /// <exception cref="PlatformUserNotFoundException"></exception>
        public int CurrentUserLicenseStatus()
        {
            JetLogger.Instance.Log(myLogfile, "Determining current user's designer/viewer permissions");
            // This call must come first: besides signing in, it creates the myCts whose token the
            // users lookup below uses.
            var authResult = GetUserAuthenticationResponseResult(out CloudUser cloudUser);
            // Set to true when any claim value contains RPT-CTR in any letter case, and to false
            // when none does. It stays null when the claims cannot be reached, and
            // FlaggedForReportsCenter reads null as false.
            this.myFlaggedForReportsCenter = authResult?.AuthenticationResult?.ClaimsPrincipal?.Claims?.Any(u => u.Value.ToUpper().Contains("RPT-CTR"));
            var response = Task.Run(async () => { return await GetUsersAsync(new GetUsersRequest(authResult.AuthenticationResult, authResult.User.OrganizationId), myCts.Token); }).Result;
            
            // The users call throws here only for RPC failures; other errors continue with the
            // response as it is.
            ValidateResponse(response, cloudUser);

            // Matches on user id, not email, so a user whose id is missing from the organization's
            // list is reported as not found.
            var user = response.Users.FirstOrDefault(u => u.UserId == cloudUser.UserId);
            if(user == null)
            {
                JetLogger.Instance.Log(myLogfile, "User \"" + cloudUser.Email + "\" not found in the \"" + cloudUser.OrganizationName + "\"");
                throw new PlatformUserNotFoundException(string.Format(StringResources.PlatformUserDoesNotExistCaption, cloudUser.Email, cloudUser.OrganizationName));
            }
            var licenseStatus = UserLicenseStatus.Unlicensed;
            
            // Designer wins over Viewer, and matching is a case-insensitive substring test.
            // Licenses ["Viewer-Basic", "Designer-Pro"] give 2, ["Viewer"] gives 1, and null or no
            // match gives 0.
            if (user.Licenses != null)
            {
                if (user.Licenses.Any(u => u.ToUpper().Contains("DESIGN"))) licenseStatus = UserLicenseStatus.Designer;
                else if (user.Licenses.Any(u => u.ToUpper().Contains("VIEWER")))  licenseStatus = UserLicenseStatus.Viewer;
            }

            JetLogger.Instance.Log(myLogfile, "User \"" + cloudUser.Email + "\" exists in \"" + cloudUser.OrganizationName + "\" with license type: " + Enum.GetName(typeof(UserLicenseStatus), licenseStatus));
            // The cast yields 0, 1 or 2, following the member order of UserLicenseStatus.
            return (int)licenseStatus;
        }


        /// <summary>
        /// Gets the license information.
        /// </summary>
        /// <param name="bypassCache">if set to <c>true</c> [bypass cache].</param>
        /// <param name="raiseExceptions">if set to <c>true</c> [raise exceptions].</param>
        /// <returns></returns>
        /// <exception cref="PlatformTimeoutException"></exception>
        /// <exception cref="PlatformNoActiveInternetConnectionException"></exception>
        /// <exception cref="PlatformPermissionDeniedException"></exception>
        /// <exception cref="PlatformUnexpectedException"></exception>
        public PlatformLicenseInfoToken GetLicenseInformation(bool bypassCache = false, bool raiseExceptions = false)
        {
            JetLogger.Instance.Log(myLogfile, "Entered GetLicenseInformation");

            // TryGetValue runs before bypassCache is tested, so when bypassing with an entry
            // present the variable already holds the cached token.
            if (myPlatformCache.TryGetValue(GetLicenseInformationCacheKey, out PlatformLicenseInfoToken cachedPlatformLicenseInfo) && !bypassCache)
            {
                JetLogger.Instance.Log(myLogfile, "Retrieved GetLicenseInformation from cache");
                return cachedPlatformLicenseInfo;
            }

            // In that bypass case the cached object is reused and updated in place, with
            // ProcessUser called for every user again. Without an entry a new token is created.
            cachedPlatformLicenseInfo = cachedPlatformLicenseInfo ?? new PlatformLicenseInfoToken();

            // This source is replaced again inside GetUserAuthenticationResponseResult, so the
            // users lookup runs under that later deadline.
            myCts = new CancellationTokenSource(TimeSpan.FromSeconds(myTimeout));

            // raiseExceptions only decides whether claim-parsing or authentication exceptions
            // propagate from the helper; RPC errors still become platform exceptions in
            // ValidateResponse.
            var authResult = GetUserAuthenticationResponseResult(out CloudUser cloudUser, raiseExceptions);
            var response = Task.Run(async () => { return await GetUsersAsync(new GetUsersRequest(authResult.AuthenticationResult, authResult.User.OrganizationId), myCts.Token); }).Result;
            ValidateResponse(response);

            response.Users.ForEach(s => cachedPlatformLicenseInfo.ProcessUser(s.FirstName, s.LastName, s.Licenses.ToList()));
            cachedPlatformLicenseInfo.SigninMethodFederated = response.Users
                .Where(user => user.OrganizationId == authResult.User.OrganizationId &&  new MailAddress(user.Email)?.Host == new MailAddress(cloudUser.Email)?.Host)
                .All(user => user.SignInMethod == SignInMethodDto.SigninMethodFederated);
            cachedPlatformLicenseInfo.AuthenticatedUserEmail = cloudUser.Email;
            cachedPlatformLicenseInfo.OrgName = cloudUser.OrganizationName;
            cachedPlatformLicenseInfo.OrgId = authResult.AuthenticationResult.ClaimsPrincipal.Claims.FirstOrDefault(u => u.Type == "organizationId")?.Value;
            var cacheEntryOptions = new MemoryCacheEntryOptions()
               .SetSlidingExpiration(TimeSpan.FromSeconds(60))
               .SetAbsoluteExpiration(TimeSpan.FromSeconds(300))
               .SetPriority(CacheItemPriority.Normal)
               .SetSize(1024);

            // Cached under a fixed key, replacing any earlier entry and restarting its 300-second
            // limit.
            myPlatformCache.Set(GetLicenseInformationCacheKey, cachedPlatformLicenseInfo, cacheEntryOptions);
            JetLogger.Instance.Log(myLogfile, "Exited GetLicenseInformation");

            return cachedPlatformLicenseInfo;
        }

        /// <summary>
        /// Returns true if the current user has a valid token cached.
        /// </summary>
        /// <returns></returns>
        public bool UserHasValidTokenCached()
        {
            // Delegates to the authentication service; no cache or network step in this class is
            // involved.
            return myAuthenticationService.UserTokenIsValid();
        }


        /// <summary>
        /// Gets the users asynchronous s2s.
        /// </summary>
        /// <param name="organizationId">The organization identifier.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public async Task<List<CloudUser>> GetUsersS2SAsync(string clientId, string tenantId, string secret, int organizationId = 0, CancellationToken cancellationToken = default)
        {
            // Application-credential lookup that returns CloudUser objects instead of the raw
            // response.
            JetLogger.Instance.Log(myLogfile, "Entered GetUsersS2S-IC");

            // The key combines client id, tenant, secret and organization id, so each credential
            // and organization combination gets its own entry.
            var usersS2SCacheKey = $"{GetUsersS2SCacheKey}:{clientId}:{tenantId}:{secret}:{organizationId}";
            if (myPlatformCache.TryGetValue(usersS2SCacheKey, out List<CloudUser> value))
            {
                return value;
            }

            // Blocks on authentication even though the method itself is async.
            var authResult = Task.Run(async () => { return await myAuthenticationService.AuthenticateAsApplication(false, cancellationToken, clientId, tenantId, secret); }).Result;

            if (authResult.HasErrors)
            {
                JetLogger.Instance.Log(myLogfile, $"GetUsersS2S-IC error: {authResult.ErrorMessage}");
                // An authentication failure yields an empty list that is not cached, so the next
                // call tries again.
                return new List<CloudUser>();
            }

            // The built list is cached without checking whether the users call reported errors.
            value = CloudUser.BuildCloudUsersFromGetUserResponse(await GetUsersAsync(new GetUsersRequest(authResult.AuthenticationResult, organizationId), cancellationToken));

            var cacheEntryOptions = new MemoryCacheEntryOptions()
               .SetSlidingExpiration(TimeSpan.FromSeconds(60))
               .SetAbsoluteExpiration(TimeSpan.FromSeconds(300))
               .SetPriority(CacheItemPriority.Normal)
               .SetSize(1024);

            myPlatformCache.Set(usersS2SCacheKey, value, cacheEntryOptions);

            JetLogger.Instance.Log(myLogfile, "Exiting GetUsersS2S-IC");

            return value;
        }

        /// <summary>
        /// Gets the platform configuration variables asynchronous.
        /// </summary>
        /// <returns></returns>
        public async Task<ICloudConfigurationVariables> GetPlatformConfigurationVariablesAsync()
        {
            // Wraps the configuration loaded at construction in a completed task.
            return await Task.FromResult(myConfigurationVariables);
        }


        /// <summary>
        /// Gets the users asynchronous s2s.
        /// </summary>
        /// <param name="organizationId">The organization identifier.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public async Task<GetUsersResponse> GetUsersS2SAsyncV2(string clientId, string tenantId, string secret, int organizationId = 0, CancellationToken cancellationToken = default)
        {
            // Variant that returns the full response so callers can see errors. It has no cache of
            // its own, though the GetUsersAsync it calls still caches successes.
            JetLogger.Instance.Log(myLogfile, "Entered GetUsersS2S-IC");

            var result = new GetUsersResponse();
            
            var authResult = Task.Run(async () => { return await myAuthenticationService.AuthenticateAsApplication(false, cancellationToken, clientId, tenantId, secret); }).Result;

            if (authResult.HasErrors)
            {
                JetLogger.Instance.Log(myLogfile, $"GetUsersS2S-IC error: {authResult.ErrorMessage}");
                result.HasErrors = true;
                // The raw authentication error goes only to the log; the caller gets a fixed
                // user-friendly message.
                result.ErrorMessage = GetUserFriendlyMessage(authResult.ErrorMessage);
                return result;
            }

            result = await GetUsersAsync(new GetUsersRequest(authResult.AuthenticationResult, organizationId), cancellationToken);           

            if(!result.HasErrors)
            {
                // On success the users list is replaced by CloudUser objects built from the same
                // response.
                result.Users = CloudUser.BuildCloudUsersFromGetUserResponse(result);
                JetLogger.Instance.Log(myLogfile, "Exiting GetUsersS2S-IC");
            }
            else
            {
                // The raw error is logged first because the message is then overwritten with the
                // friendly text.
                JetLogger.Instance.Log(myLogfile, result.ErrorMessage);
                result.HasErrors = true;
                result.ErrorMessage = GetUserFriendlyMessage(result.ErrorMessage);
            }

            return result;
        }

        public string GetAiToken(bool forceRefresh = false)
        {
            // Blocks the caller until GetAiTokenAsync finishes.
            var task = GetAiTokenAsync(forceRefresh);
            return task.Result;
        }

        public async Task<string> GetAiTokenAsync(bool forceRefresh = false)
        {
            // Gets an AI access token; any failure, including a missing result, is logged and
            // returned as null instead of thrown.
            JetLogger.Instance.Log(myLogfile, "Entered GetAiTokenAsync-IC");

            try
            {
                myCts = new CancellationTokenSource(TimeSpan.FromSeconds(myTimeout));
                // User sign-in, silent then interactive, runs first under a fresh myTimeout-second
                // deadline, before the AI token is requested.
                var authResult = Task.Run(async () =>
                
                    await this.myAuthenticationService.AutomaticallyAuthenticateAsUser(false,
                        myCts.Token, AzureAdAuthenticationBehavior.SilentThenInteractive))
                    .Result;
            
                // forceRefresh is passed straight to the authentication service.
                var result = await myAuthenticationService.AuthenticateForAi(forceRefresh);
                return result.AuthenticationResult.AccessToken;
            }
            catch (Exception e)
            {
                JetLogger.Instance.Log(myLogfile, $"Failed to generate AI token.");
                JetLogger.Instance.Log(myLogfile, $"{e.Message}");
                return null;
            }
        }

        public string GetReportsCenterToken(bool forceRefresh = true)
        {
            // Synchronous form of the same two steps for the reports center. forceRefresh defaults
            // to true here, unlike GetAiToken, and failures are logged and return null.
            JetLogger.Instance.Log(myLogfile, "Entered GetReportsCenterTokenAsync");

            try
            {
                myCts = new CancellationTokenSource(TimeSpan.FromSeconds(myTimeout));
                var authResult = Task.Run(async () =>

                     await this.myAuthenticationService.AutomaticallyAuthenticateAsUser(false,
                        myCts.Token, AzureAdAuthenticationBehavior.SilentThenInteractive))
                    .Result;
            
                // Blocks on the reports-center token request after the user sign-in above has
                // finished.
                var result = Task.Run(async () => await myAuthenticationService.AuthenticateForReportsCenter(forceRefresh)).Result;
                return result.AuthenticationResult.AccessToken;
            }
            catch (Exception e)
            {
                JetLogger.Instance.Log(myLogfile, $"Failed to generate Angles token.");
                JetLogger.Instance.Log(myLogfile, $"{e.Message}");
                return null;
            }
        }

        #region Helpers

        private string GetUserFriendlyMessage(string errorMessage)
        {
            // Only a message containing both 403 and PermissionDenied maps to the
            // insufficient-permissions text. For example, a 403 without PermissionDenied, or a
            // 500, gets the internal-error text.
            string userFriendlyMessage = string.Empty;
            if (errorMessage.Contains("403") && errorMessage.Contains("PermissionDenied"))
            {
                userFriendlyMessage += StringResources.UnableToGetPlatformUsersDueToInsufficientPermissionsMessage;
            }
            else
            {
                userFriendlyMessage += StringResources.UnableToGetPlatformUsersDueToInternalErrorMessage;
            }

            return userFriendlyMessage;
        }

        // May throw many exceptions, including:
        //   - PlatformTimeoutException
        //   - PlatformNoActiveInternetConnectionException
        //   - PlatformPermissionDeniedException
        //   - PlatformUnexpectedException
        private UserAuthenticationResponse GetUserAuthenticationResponseResult(out CloudUser cloudUser, bool raiseExceptions = false)
        {
            // Signs in the current user and parses a CloudUser from the token claims. Both
            // outcomes come back to the caller: the auth result as the return value, and the user
            // through the out parameter.
            JetLogger.Instance.Log(myLogfile, "Verifying user");
            // Replaces the shared source. CurrentUserLicenseStatus and GetLicenseInformation then
            // reuse its token for their follow-up calls.
            myCts = new CancellationTokenSource(TimeSpan.FromSeconds(myTimeout));
            // Silent login is tried first, then interactive, and this thread blocks until it
            // finishes or the deadline cancels it.
            var authResult = Task.Run(async () => { return await myAuthenticationService.AutomaticallyAuthenticateAsUser(false, myCts.Token, AzureAdAuthenticationBehavior.SilentThenInteractive); }).Result;

            cloudUser = null;
                                                                                                                                                                                                                                                                                                                    
            // A failure here, either while parsing the claims or when rethrowing the stored auth
            // exception, leaves cloudUser null. The exception propagates only when raiseExceptions
            // is true.
            try{
                if(authResult?.AuthenticationResult != null){
                    cloudUser = CloudUser.BuildCloudUserFromJwtClaims(authResult.AuthenticationResult.ClaimsPrincipal.Claims);
                } else if(authResult?.HasErrors == true) {
                    throw authResult.Exception;
                }
            }
            catch{
                cloudUser = null;
                if (raiseExceptions) throw;
            }
            // When the exception was swallowed this still runs, so an RPC failure still becomes a
            // platform exception. Any other failure returns the auth result with cloudUser null.
            ValidateResponse(authResult);

            return authResult;
        }

        // Ensure request is valid, record errors if not
        private bool ValidateRequest(BaseRequest request, BaseAuthenticationResponse response)
        {
            // A null request, or one with neither an authentication result nor a non-empty access
            // token, gets an exception and message recorded on the response. The return value is
            // true only when the response has no errors.
            if (request == null)
                response.Exception = new ArgumentNullException(nameof(request));
            else if (request.AuthenticationResult == null && string.IsNullOrEmpty(request.AccessToken))
                response.Exception = new ArgumentException($"The request authentication token is null.", nameof(request));

            if (response.Exception != null)
            {
                response.HasErrors = true;
                response.ErrorMessage = response.Exception.Message;
            }

            return !response.HasErrors;
        }

        // Transform responses with errors into exceptions, log the errors
        private void ValidateResponse(BaseAuthenticationResponse response, CloudUser passedInUser = null)
        {
            // Throws only when a response has errors, carries an exception, and that exception is
            // an RpcException; every other response passes through without effect.
            if (response.HasErrors)
            {
                if (response.Exception != null)
                {
                    JetLogger.Instance.Log(myLogfile, $"Error validating response: {response.ErrorMessage}");
                    if (response.Exception is RpcException)
                    {
                        // The user named in the message comes from the caller when given,
                        // otherwise from the response's claims, and stays null if parsing fails.
                        CloudUser user = null;
                        if (passedInUser != null)
                        {
                            user = passedInUser;
                        }
                        else
                        {
                            try
                            {
                                user = CloudUser.BuildCloudUserFromJwtClaims(response?.AuthenticationResult?.ClaimsPrincipal?.Claims);
                            }
                            catch { }
                        }

                        // Checks run in order on the message text. DNS resolution failed gives
                        // no-connection. Then 403 or 500 gives permission-denied naming the user,
                        // or an unexpected error when no user is known. Then Cancelled gives a
                        // timeout, and anything else an unexpected error with the raw message. A
                        // message containing both 500 and Cancelled is thus treated as a
                        // permission error.
                        if (response.ErrorMessage.Contains("DNS resolution failed"))
                            throw new PlatformNoActiveInternetConnectionException(String.Format(StringResources.PlatformDNSResolutionErrorCaption));
                        else if (response.ErrorMessage.Contains("403") || response.ErrorMessage.Contains("500"))
                        {
                            if (user != null)
                                throw new PlatformPermissionDeniedException(string.Format(StringResources.PlatformUserDeactivatedErrorCaption, user?.Email, user?.OrganizationName));
                            else
                                throw new PlatformUnexpectedException(String.Format(StringResources.PlatformUserPermissionErrorCaption));
                        }
                        else if (response.ErrorMessage.Contains("Cancelled"))
                            throw new PlatformTimeoutException(String.Format(StringResources.PlatformTimeoutErrorCaption));
                        else
                            throw new PlatformUnexpectedException(response.ErrorMessage);
                    }
                }
            }
        }

        // Initializes platform logging
        private void InitPlatformLogging()
        {
            // The log file path is derived from the current process name.
            var logPath = PlatformSettings.GetLogFilePath(Process.GetCurrentProcess().ProcessName);
            
            try{
                myLogfile = JetLogger.Instance.Init(logPath);
            } catch(UnauthorizedAccessException){
                // When the path cannot be written, myLogfile stays empty and the configuration
                // dump below is skipped.
                JetLogger.Instance.Log(() => $"Access to the path {logPath} is denied. Platform logging is disabled. Try re-running Excel as administrator.");
                return;
            }

            JetLogger.Instance.Log(myLogfile, $"PlatformService initialized successfully with the following configuration:");

            // Logs each string, bool or int property, nullable forms included, with its value, and
            // each item of every string array property.
            foreach (var prop in myConfigurationVariables.GetType().GetProperties())
            {
                var proptype = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;

                if (proptype == typeof(string) || proptype == typeof(bool) || proptype == typeof(int))
                {
                    // Timeout is logged as the effective myTimeout, so a configured 0 shows as
                    // 120.
                    if (prop.Name == "Timeout")
                        JetLogger.Instance.Log(myLogfile, prop.Name + ": " + myTimeout);
                    else
                        JetLogger.Instance.Log(myLogfile, prop.Name + ": " + prop.GetValue(myConfigurationVariables, null).ToString());
                }
                if (proptype == typeof(string[]))
                {
                    JetLogger.Instance.Log(myLogfile, prop.Name + $" array contains: ");

                    foreach (string item in (string[])prop.GetValue(myConfigurationVariables))
                    {
                        JetLogger.Instance.Log(myLogfile, prop.Name + $": " + item);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the connectors s2s.
        /// </summary>
        /// <param name="clientId">The client identifier.</param>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="secret">The secret.</param>
        /// <param name="organizationId">The organization identifier.</param>
        /// <param name="refreshToken"></param>
        /// <returns></returns>
        public async Task<List<string>> GetConnectorSkusAsync(string clientId, string tenantId, string secret, int organizationId = 0, string refreshToken = "")
        {
            // Validate and decrypt client secret
            var tempSecret = string.Empty;

            // With no refresh token, the secret is treated as local-machine protected and
            // decrypted, and the text as passed is used if that fails. With a refresh token the
            // secret is not needed, and an empty string goes on.
            if (string.IsNullOrEmpty(refreshToken) && !TryLocalMachineUnprotect(secret, out tempSecret))
                tempSecret = secret;

            // This may be served from the fixed-key connector cache, regardless of the credentials
            // given.
            var result = await GetMappedConnectorsAsync(clientId, tenantId, tempSecret, organizationId, refreshToken);

            // A null result, returned when the license lookup reported errors, becomes an empty
            // list.
            return result == null ? new List<string>() : RetrieveSkus(result);
        }

        /// <summary>
        /// Request Azure B2C Token
        /// </summary>
        /// <param name="refreshToken"></param>
        /// <returns></returns>
        public async Task<string> RequestUserAccessTokenB2CAsync(string refreshToken)
        {
            // Trades a B2C refresh token for a user access token, returning an empty string
            // instead of throwing when discovery fails or no token comes back.
            ICloudConfigurationVariables configVariables = await GetPlatformConfigurationVariablesAsync();
            using (var client = new HttpClient())
            {
                // The OpenID discovery document is fetched from the configured URL with endpoint
                // and issuer-name validation turned off, and it supplies the token endpoint.
                DiscoveryDocumentResponse homeDiscoveryDocumentResponse = await client.GetDiscoveryDocumentAsync(new DiscoveryDocumentRequest
                {
                    Address = configVariables.OpenIdUrl,
                    Policy = { ValidateEndpoints = false, ValidateIssuerName = false }

                });
                if (!homeDiscoveryDocumentResponse.IsError)
                {

                    // Refresh-token grant for the configured client. The scope is openid profile
                    // offline_access plus the first configured login scope ending in
                    // /access_as_user, and First throws InvalidOperationException if none does.
                    var homeTokenResonse = await client.RequestTokenAsync(new TokenRequest
                    {
                        Address = homeDiscoveryDocumentResponse.TokenEndpoint,
                        GrantType = "refresh_token",
                        ClientId = configVariables.ClientId,
                        Parameters = {
                            { "content_type", "application/json" },
                            { "refresh_token", refreshToken },
                            { "scope", "openid profile offline_access " + configVariables.UserLoginScopes.Where(s => s.EndsWith("/access_as_user")).First() }
                        }
                    });
                    return homeTokenResonse.AccessToken ?? String.Empty;
                }
            }
            return String.Empty;
        }
        public async Task<GetUsersResponse> GetUsersB2CAsync(string refreshToken, int organizationId = 0, string userEmail = "", CancellationToken cancellationToken = default)
        {
            // B2C user lookup for refresh-token callers, optionally narrowed to one email, with
            // errors reduced to a friendly message.
            JetLogger.Instance.Log(myLogfile, "Entered GetUsersB2CAsync");
            var result = new GetUsersResponse();  
            var accessToken = await RequestUserAccessTokenB2CAsync(refreshToken);
            // An empty token skips the lookup and returns the new response with no users and no
            // error flag.
            if (!String.IsNullOrEmpty(accessToken))
            {
                // The request carries the access token in place of an auth result, and it passes
                // through the users cache like any other request.
                result = await GetUsersAsync(new GetUsersRequest(null, organizationId, accessToken, true), cancellationToken);
                if(result.Users != null && !String.IsNullOrEmpty(userEmail))
                {
                    // Keeps only exact, case-sensitive email matches while copying the error
                    // fields of the original response.
                    var user = result.Users.Where(u => u.Email == userEmail).ToList();
                    result = new GetUsersResponse { Users = user, HasErrors = result.HasErrors, Exception = result.Exception, ErrorMessage = result.ErrorMessage };
                }
                if (!result.HasErrors)
                {
                    result.Users = CloudUser.BuildCloudUsersFromGetUserResponse(result);
                    JetLogger.Instance.Log(myLogfile, "Exiting GetUsersB2CAsync");
                }
                else
                {
                    JetLogger.Instance.Log(myLogfile, result.ErrorMessage);
                    result.HasErrors = true;
                    result.ErrorMessage = GetUserFriendlyMessage(result.ErrorMessage);
                }
            }
            return result;
        }
    
        /// <summary>
        /// Get Cloud User
        /// </summary>
        /// <returns></returns>
        /// <exception cref="PlatformUnexpectedException"></exception>
            public CloudUser GetCurrentCloudUser()
            {
                // Returns the signed-in user, served from a fixed-key cache entry for up to 300
                // seconds.
                JetLogger.Instance.Log(myLogfile, "Entered GetCurrentCloudUser");
            
                if (myPlatformCache.TryGetValue(GetCloudUser, out CloudUser value))
                {
                    JetLogger.Instance.Log(myLogfile, "Retrieved GetCloudUser from cache");
                    return value;
                }

                // Exceptions from authentication or validation skip the caching below; otherwise
                // the user parsed from the claims is stored.
                GetUserAuthenticationResponseResult(out value);

                var cacheEntryOptions = new MemoryCacheEntryOptions()
                   .SetSlidingExpiration(TimeSpan.FromSeconds(60))
                   .SetAbsoluteExpiration(TimeSpan.FromSeconds(300))
                   .SetPriority(CacheItemPriority.Normal)
                   .SetSize(1024);

                myPlatformCache.Set(GetCloudUser, value, cacheEntryOptions);
            

                JetLogger.Instance.Log(myLogfile, "Exited GetCurrentCloudUser");

                return value;
            }

        /// <summary>
        /// Retrieves list of SKUs from platform connector object
        /// </summary>
        /// <param name="platformConnector"></param>
        /// <returns></returns>
        private List<string> RetrieveSkus(PlatformConnectorHelper platformConnector)
        {
            // Concatenates the seven connector lists in this fixed order, keeping any duplicates.
            List<string> connectors = new List<string>();
            platformConnector.BCConnectors.ForEach(u => connectors.Add(u));
            platformConnector.BudgetsConnectors.ForEach(u => connectors.Add(u));
            platformConnector.EnterpriseConnectors.ForEach(u => connectors.Add(u));
            platformConnector.FSCMConnectors.ForEach(u => connectors.Add(u));
            platformConnector.GPConnectors.ForEach(u => connectors.Add(u));
            platformConnector.NAVConnectors.ForEach(u => connectors.Add(u));
            platformConnector.UniversalConnectors.ForEach(u => connectors.Add(u));

            return connectors;
        }

        /// <summary>
        /// Local machine unprotect.
        /// </summary>
        /// <param name="encryptedText"></param>
        /// <param name="plainText"></param>
        /// <returns></returns>
        private static bool TryLocalMachineUnprotect(string encryptedText, out string plainText)
        {
            // Any exception from decryption is swallowed and reported as false with an empty
            // plaintext.
            try
            {
                plainText = ProtectedDataHelper.LocalMachineUnprotect(encryptedText);
                return true;
            }
            catch (Exception) { }

            plainText = String.Empty;
            return false;
        }

        /// <summary>
        /// The underlying values 0, 1 and 2 are the integers CurrentUserLicenseStatus returns, so
        /// reordering the members changes that result.
        /// </summary>
        internal enum UserLicenseStatus
        {
            Unlicensed,
            Viewer,
            Designer
        }

        #endregion Helpers
    }
}
