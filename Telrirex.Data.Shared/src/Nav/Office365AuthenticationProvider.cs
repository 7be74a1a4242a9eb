namespace Telrirex.Data.Shared.Nav
{
    using GartaDex;
    using static GartaDex.MsalShared;
    using Microsoft.Identity.Client;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Net;
    using Telrirex.Services.Shared;
    using Telrirex.Data.Shared.Wrappers;
    using self = Office365AuthenticationProvider;
    using Telrirex.Data.Shared.Nav.Resources;

    /// <summary>
    /// Represents the NAV web service client-side Microsoft 365 authentication support.
    /// </summary>
    public class Office365AuthenticationProvider : IOffice365AuthenticationProvider
    {
        private static readonly object myLockObject = new object();
        /// <summary>
        /// Scope for the business web-service API; the ".default" suffix asks for every permission
        /// already granted to the application.
        /// </summary>
        private static readonly string myResource = "https://api.businesscentral.dynamics.com/.default";
        /// <summary>
        /// The "{AadTenantId}" placeholder is replaced with the authentication tenant before the
        /// authority URI is built.
        /// </summary>
        private const string S2SAuthority = "https://login.microsoftonline.com/{AadTenantId}/oauth2/v2.0/token";

        /// <summary>
        /// Gets or sets the authentication context.
        /// </summary>
        /// <value>
        /// The authentication context.
        /// </value>
        public virtual IAuthenticationContextWrapper AuthenticationContext { get; protected set; }

        /// <summary>
        /// Gets or sets if the user can be prompted for login or not
        /// </summary>
        public bool AllowPromptForCredentials { get; set; }

        /// <summary>
        /// Gets the MsalErrorCode value.
        /// </summary>
        /// <value>
        /// The MSAL error code value.
        /// </value>
        public GartaDex.MsalShared.MsalErrorCodes MsalErrorCode { get; private set; }

        /// <summary>
        /// Gets the UseD365Credentials value.
        /// </summary>
        /// <value>
        /// The UseD365Credentials value.
        /// </value>
        public bool UseD365Credentials { get; private set; }

        /// <summary>
        /// Gets the user name function.
        /// </summary>
        /// <value>
        /// The user name function.
        /// </value>
        private Func<string> UserName { get; }

        /// <summary>
        /// Gets the password function.
        /// </summary>
        /// <value>
        /// The password function.
        /// </value>
        private Func<string> Password { get; }

        /// <summary>
        /// Gets the tenant function.
        /// </summary>
        /// <value>
        /// The tenant function.
        /// </value>
        private Func<string> GetTenant { get; }

        /// <summary>
        /// Gets the server application ID function.
        /// </summary>
        /// <value>
        /// The server application ID function.
        /// </value>
        private Func<string> GetServerApplicationId { get; }

        /// <summary>
        /// Gets the client application Id function.
        /// </summary>
        private Func<string> GetClientApplicationId { get; }

        /// <summary>
        /// Gets the AadApplicationSecret
        /// </summary>
        private Func<string> GetAzureActiveDirectoryApplicationSecret { get; }

        /// <summary>
        /// Gets the UserAccountId
        /// </summary>
        private Func<string> GetMicrosoft365AccountId { get; }

        /// <summary>
        /// Gets the current authentication type function.
        /// </summary>
        /// <value>
        /// The current authentication type function.
        /// </value>
        private Func<NavWebServiceAuthenticationType> GetCurrentAuthenticationType { get; }

        /// <summary>
        /// Gets the current dynamics 365 authentication tenant function.
        /// </summary>
        /// <value>
        /// The current dynamics 365 authentication tenant function.
        /// </value>
        public Func<string> GetDynamics365AuthenticationTenant { get; }

        /// <summary>
        /// Gets the current dynamics 365 FandSC URL function.
        /// </summary>
        /// <value>
        /// The current dynamics 365 FandSC URL function.
        /// </value>
        private Func<string> GetDynamics365FandSCUrl { get; }

        /// <summary>
        /// Gets the current data source type function.
        /// </summary>
        public Func<DataSourceType> GetCurrentDataSourceType { get; }

        /// <summary>
        /// Gets the MSAL caller value.
        /// </summary>
        /// <value>
        /// The MSAL caller value.
        /// </value>
        private Caller MsalCaller { get; }

        /// <summary>
        /// Gets the MSAL settings value.
        /// </summary>
        /// <value>
        /// The MSAL settings value.
        /// </value>
        private JetSettingsForMsal MsalSettings { get; set; }

        /// <summary>
        /// Gets the RedirectUrl.
        /// </summary>
        /// <value>
        /// The RedirectUrl.
        /// </value>
        private Func<string> RedirectUrl { get; }

        /// <summary>
        /// Gets the PreloadingDataSourceSchema.
        /// </summary>
        /// <value>
        /// The PreloadingDataSourceSchema.
        /// </value>
        private bool PreloadingDataSourceSchema { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Office365AuthenticationProvider"/> class.
        /// </summary>
        public Office365AuthenticationProvider(Func<NavWebServiceAuthenticationType> getCurrentAuthenticationType, Func<string> userName, Func<string> password, Func<string> getTenant, Func<string> getServerApplicationId, Func<string> getClientApplicationId, Func<string> getDynamics365AuthenticationTenant, bool useD365Credentials = false, Caller msalCaller = Caller.Excel, Func<string> azureActiveDirectoryApplicationSecret = null, Func<string> microsoft365AccountId = null, Func<string> redirectUri = null, bool preloadingDataSourceSchema = false)
        {
            // The callbacks are stored, not called, so tenant, IDs and credentials are read fresh
            // on each sign-in.
            GetCurrentAuthenticationType = getCurrentAuthenticationType ?? throw new ArgumentNullException("getCurrentAuthenticationType");
            // The user name and password callbacks may be null. Paths that call them need them
            // set.
            UserName = userName;
            Password = password;
            GetTenant = getTenant ?? throw new ArgumentNullException("getTenant");
            GetServerApplicationId = getServerApplicationId ?? throw new ArgumentNullException("getServerApplicationId");
            GetClientApplicationId = getClientApplicationId ?? throw new ArgumentNullException("getClientApplicationId");
            GetDynamics365AuthenticationTenant = getDynamics365AuthenticationTenant ?? throw new ArgumentNullException("getDynamics365AuthenticationTenant");
            UseD365Credentials = useD365Credentials;
            AllowPromptForCredentials = true;
            MsalErrorCode = GartaDex.MsalShared.MsalErrorCodes.None;
            // This constructor has no data source callback, so every call treats the connection as
            // Microsoft 365.
            GetCurrentDataSourceType = () => DataSourceType.BusinessCentralWebServicesCloud;
            MsalCaller = msalCaller;
            // Missing optional callbacks become functions that return an empty string. Later code
            // can call them without null checks, and an empty result selects the fallback
            // branches.
            GetAzureActiveDirectoryApplicationSecret = azureActiveDirectoryApplicationSecret ?? (() => "");
            GetMicrosoft365AccountId = microsoft365AccountId ?? (() => "");
            RedirectUrl = redirectUri ?? (() => "");
            PreloadingDataSourceSchema = preloadingDataSourceSchema;
            // Settings are loaded once, here. A failure while loading leaves MsalSettings holding
            // whatever values were assigned before the failure.
            GetRequiredMsalValues();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Office365AuthenticationProvider"/> class.
        /// </summary>
        /// <param name="getCurrentAuthenticationType">The current authentication type function.</param>
        /// <param name="userName">The user name function.</param>
        /// <param name="password">The password function.</param>
        /// <param name="getTenant">The server Azure Ad tenant function.</param>
        /// <param name="getServerApplicationId">The server application ID function.</param>
        /// <param name="getClientApplicationId">The client application ID function.</param>
        /// <param name="getDynamics365AuthenticationTenant">The current dynamics 365 authentication tenant function.</param>
        /// <param name="getDynamics365FandSCUrl">The current dynamics 365 FandSC URL function.</param>
        /// <param name="getdataSourceType">The current data source type function.</param>
        /// <param name="useD365Credentials">By default false.</param>
        public Office365AuthenticationProvider(Func<NavWebServiceAuthenticationType> getCurrentAuthenticationType, Func<string> userName, Func<string> password, Func<string> getTenant, Func<string> getServerApplicationId, Func<string> getClientApplicationId, Func<string> getDynamics365AuthenticationTenant, Func<string> getDynamics365FandSCUrl, Func<DataSourceType> getdataSourceType, bool useD365Credentials = false, Func<string> microsoft365AccountId = null)
        {
            // The data source and the URL callback are required here because the Dynamics365FandSC
            // paths call them.
            GetCurrentAuthenticationType = getCurrentAuthenticationType ?? throw new ArgumentNullException("getCurrentAuthenticationType");
            UserName = userName;
            Password = password;
            GetTenant = getTenant ?? throw new ArgumentNullException("getTenant");
            GetServerApplicationId = getServerApplicationId ?? throw new ArgumentNullException("getServerApplicationId");
            GetClientApplicationId = getClientApplicationId ?? throw new ArgumentNullException("getClientApplicationId");
            GetDynamics365AuthenticationTenant = getDynamics365AuthenticationTenant ?? throw new ArgumentNullException("getDynamics365AuthenticationTenant");
            GetDynamics365FandSCUrl = getDynamics365FandSCUrl ?? throw new ArgumentNullException("getDynamics365FandSCUrl");
            GetCurrentDataSourceType = getdataSourceType ?? throw new ArgumentNullException("getdataSourceType");
            UseD365Credentials = useD365Credentials;
            AllowPromptForCredentials = true;
            MsalErrorCode = GartaDex.MsalShared.MsalErrorCodes.None;
            // The secret and redirect callbacks are not set in this constructor.
            GetMicrosoft365AccountId = microsoft365AccountId ?? (() => "");
            GetRequiredMsalValues();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Office365AuthenticationProvider"/> class.
        /// This constructor is called from the Power BI data connector
        /// to get the credentials so it can prompt the user to sign-in into Azure AD.
        /// </summary>
        /// <param name="userName">The user name function.</param>
        /// <param name="password">This parameter is not used.</param>
        /// <param name="dynamics365AuthenticationTenant">The current dynamics 365 authentication tenant function.</param>
        public Office365AuthenticationProvider(Func<string> userName, Func<string> password, Func<string> dynamics365AuthenticationTenant)
        {
            // This constructor sets only the user name, password and authentication tenant. The
            // AccessControlService path needs only those three, because it passes the user name as
            // the client ID and the password as the secret.
            GetCurrentAuthenticationType = () => NavWebServiceAuthenticationType.AccessControlService;
            UserName = userName;
            Password = password;
            GetDynamics365AuthenticationTenant = dynamics365AuthenticationTenant ?? throw new ArgumentNullException("dynamics365AuthenticationTenant");
            Func<DataSourceType> getCurrentDataSourceType = () =>
            {
                return DataSourceType.BusinessCentralWebServicesCloud;
            };

            Func<DataSourceType> self = getCurrentDataSourceType;
            GetCurrentDataSourceType = getCurrentDataSourceType;
            GetCurrentDataSourceType = self;
            MsalErrorCode = GartaDex.MsalShared.MsalErrorCodes.None;
        }

        /// <summary>
        /// Gets or sets the authentication result.
        /// </summary>
        /// <value>
        /// The authentication result.
        /// </value>
        public virtual IAuthenticationResultWrapper AuthenticationResult { get; set; }

        /// <summary>
        /// Gets the current client application identifier.
        /// </summary>
        /// <value>
        /// The current client application identifier.
        /// </value>
        public string CurrentClientApplicationId { get; private set; }

        /// <summary>
        /// Gets the required MSAL values.
        /// </summary>
        private void GetRequiredMsalValues()
        {
            try
            {
                // These defaults use local settings, Windows authentication and no configuration
                // server. Any step below may then override them.
                MsalSettings = new JetSettingsForMsal
                {
                    ConfigurationServiceServer = string.Empty,
                    ConfigurationServicePort = 0,
                    UseWindowsAuth = true,
                    MsalCaller = MsalCaller,
                    JetHubUri = string.Empty,
                    RedirectUri = string.Empty,
                    UseLocalSettings = true,
                    UseCentralizedSettings = false,
                    SqlConnectionString = String.Empty
                };

                // Building the settings file is attempted once. A failure gives a null file, not
                // an exception.
                this.LoadJetServiceSettings(out ServiceSettingsFile serviceSettingsFile);
                // With no settings file the connection string stays empty.
                MsalSettings.SqlConnectionString = serviceSettingsFile == null ? string.Empty : serviceSettingsFile.GetSqlConnectionString();

                // Bi callers return early, so the DevTools Settings.xml below is never read for
                // them.
                if (MsalCaller == Caller.Bi)
                {
                    // Centralized settings are on only when a settings file could be built.
                    MsalSettings.UseCentralizedSettings = serviceSettingsFile != null;
                    // A caller-supplied redirect URL wins. The hub URI is derived from it, and
                    // "JetHubUrl" from the file is never read.
                    if (!string.IsNullOrEmpty(RedirectUrl()))
                    {
                        MsalSettings.RedirectUri = RedirectUrl();
                        MsalSettings.GenerateJetHubUri();
                        return;
                    }

                    // Without a settings file, JetHubUri keeps its empty default before the
                    // redirect URI is generated.
                    if (serviceSettingsFile != null)
                        MsalSettings.JetHubUri = serviceSettingsFile["JetHubUrl"];

                    MsalSettings.GenerateJetHubRedirectUri();
                    return;
                }

                // For DevTools, a per-user Settings.xml, if present, overwrites the defaults
                // above. A redirect URI is generated only when that file turns on centralized
                // settings.
                if (MsalCaller == Caller.DevTools && File.Exists(EnvironmentUtility.ApplicationDataPath + "\\Settings.xml"))
                {
                    var serializer = new JetXmlSerializer();
                    serializer.Deserialize(EnvironmentUtility.ApplicationDataPath + "\\Settings.xml", MsalSettings);
                    if (MsalSettings.UseCentralizedSettings)
                    {
                        MsalSettings.GenerateJetHubRedirectUri();
                    }
                }
            }
            catch
            {    // Left intentionally
            }
        }

        /// <summary>
        /// Loads the jet service settings.
        /// </summary>
        /// <param name="serviceSettingsFile"></param>
        /// <returns></returns>
        private bool LoadJetServiceSettings(out ServiceSettingsFile serviceSettingsFile)
        {
            try
            {
                // The empty argument is passed as is. Any exception from the constructor is
                // reported as "no settings file".
                serviceSettingsFile = new ServiceSettingsFile(string.Empty);
                return true;
            }
            catch
            {
                serviceSettingsFile = null;
                return false;
            }
        }

        /// <summary>
        /// Determines whether this instance is logged in.
        /// </summary>
        /// <param name="microsoft365UserAccountId"></param>
        /// <returns>
        /// <c>true</c> if this instance is logged in; otherwise, <c>false</c>.
        /// </returns>
        public bool IsLoggedIn(string microsoft365UserAccountId, bool isFandSCConnection = false)
        {
            // A new context is created on every call so it matches the current data source and
            // settings.
            AuthenticationContext = new AuthenticationContextWrapper(this.MsalSettings, GetCurrentDataSourceType());

            // This also overwrites CurrentClientApplicationId as a side effect.
            var (clientId, tenant) = this.AssignAuthenticationValues(GetCurrentDataSourceType());
            return this.AuthenticationContext.IsLoggedIn(clientId, tenant, microsoft365UserAccountId, isFandSCConnection);
        }

        /// <summary>
        /// Signs out.
        /// </summary>
        public void SignOut(string microsoft365UserAccountId, bool isFandSCConnection = false)
        {
            AuthenticationContext = new AuthenticationContextWrapper(this.MsalSettings, GetCurrentDataSourceType());

            var (clientId, tenant) = this.AssignAuthenticationValues(GetCurrentDataSourceType());
            this.AuthenticationContext.SignOut(clientId, tenant, microsoft365UserAccountId, isFandSCConnection);
        }

        /// <summary>
        /// Signs in.
        /// </summary>
        public void SignIn(string[] scopes = null)
        {
            // OR-ing adds TLS 1.2 and keeps the protocols already enabled. The setting is
            // process-wide.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            var authenticationType = GetCurrentAuthenticationType();

            // CurrentClientApplicationId is only used in Microsoft365 and Dynamics 365 connection to get the settings for the hub API
            if (authenticationType != NavWebServiceAuthenticationType.AccessControlService)
                CurrentClientApplicationId = GetClientApplicationId();

            // Bi callers skip the type switch. GetMicrosoft365AccessToken applies its own type
            // rules for them, including NavUserPassword.
            if (MsalCaller == Caller.Bi)
            {
                this.GetMicrosoft365AccessToken();
                return;
            }
            switch (authenticationType)
            {
                case NavWebServiceAuthenticationType.AccessControlService:
                case NavWebServiceAuthenticationType.Office365:
                    // An empty authorization code means no code exchange is attempted.
                    GetMicrosoft365AccessToken("", scopes);
                    return;
                case NavWebServiceAuthenticationType.Dynamics365:
                    SignInDynamics365();
                    return;
            }

            // Reached for Windows, NavUserPassword and any other type when the caller is not Bi.
            throw new InvalidOperationException("The Microsoft365AuthenticationProvider only supports Microsoft 365 authentication types.");
        }

        /// <summary>
        /// Gets an access token.
        /// </summary>
        /// <returns>The access token.</returns>
        public string GetAccessToken()
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            // A token is refreshed when it is missing or expires within one minute. Example: it
            // expires at 10:00:30 UTC and it is now 09:59:45. Then 10:00:30 < 10:00:45, so a new
            // token is fetched.
            if (AuthenticationResult == null || AuthenticationResult.ExpiresOn.UtcDateTime < DateTime.UtcNow.AddMinutes(1)) // Have an expiration + 1 min)
            {
                GetMicrosoft365AccessToken();
            }

            // An empty string, not null, is returned when no result could be obtained.
            return this.AuthenticationResult?.AccessToken ?? string.Empty;
        }

        /// <summary>
        /// Assigns the authentication values to be used in the connection.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="NavWebServiceOffice365AuthorizationEmptyConfigurationException"></exception>
        private (string clientId, string tenant) AssignAuthenticationValues(DataSourceType dataSourceType)
        {
            // Both values start empty. Only the assignments below decide what is returned.
            var (clientId, tenant) = (string.Empty, string.Empty);

            //// Almost all settings are based on credential from the Microsoft365 or Dynamics365 connection
            tenant = GetTenant();
            clientId = GetClientApplicationId();
            // A null secret callback is treated as an empty secret.
            var appSecret = GetAzureActiveDirectoryApplicationSecret is null ? "" : GetAzureActiveDirectoryApplicationSecret();
            CurrentClientApplicationId = clientId;

            switch (dataSourceType)
            {
                case DataSourceType.BusinessCentralWebServicesCloud:
                    // The tenant and client ID fall back when either is empty. For Bi callers
                    // without local settings, a missing secret also triggers the fallback.
                    if (string.IsNullOrEmpty(tenant) || string.IsNullOrEmpty(clientId) || (!MsalSettings.UseLocalSettings && MsalCaller == Caller.Bi && string.IsNullOrEmpty(appSecret)))
                    {
                        // A non-empty authentication tenant replaces the server tenant. Otherwise
                        // the server tenant, which may be empty, is kept.
                        tenant = !string.IsNullOrEmpty(GetDynamics365AuthenticationTenant()) ? GetDynamics365AuthenticationTenant() : tenant;
                        // The client ID is cleared first, so it stays empty unless an environment
                        // application ID is found.
                        CurrentClientApplicationId = string.Empty;
                        clientId = string.Empty;

                        var appId = string.Empty;
                        if (EnvironmentUtility.TryGetMicrosoft365ApplicationId(out appId))
                        {
                            CurrentClientApplicationId = appId;
                            clientId = appId;
                        }
                    }
                    break;
                case DataSourceType.SynapseWithFandSC:
                    // For this data source, "tenant" carries the service URL, not a directory
                    // tenant. An empty URL is rejected here.
                    tenant = GetDynamics365FandSCUrl();
                    if (string.IsNullOrEmpty(tenant))
                        throw new NavWebServiceOffice365AuthorizationEmptyConfigurationException();
                    break;
            }

            return (clientId, tenant);
        }

        /// <summary>
        /// Signs in to Dynamics 365 directly. This isn't a common scenario.
        /// </summary>
        private void SignInDynamics365()
        {
            try
            {
                // The data source is read once so the context, the values and the checks below all
                // see the same value.
                DataSourceType dataSourceType = GetCurrentDataSourceType();
                AuthenticationContext = new AuthenticationContextWrapper(this.MsalSettings, dataSourceType);

                var (clientId, tenant) = this.AssignAuthenticationValues(dataSourceType);

                if (dataSourceType == DataSourceType.SynapseWithFandSC && string.IsNullOrEmpty(tenant))
                    throw new NavWebServiceOffice365AuthorizationEmptyConfigurationException();

                // A client ID that is empty or only whitespace cannot identify the application, so
                // it is rejected before any token request.
                if (string.IsNullOrWhiteSpace(clientId))
                    throw new NavWebServiceOffice365AuthorizationEmptyConfigurationException();

                // With stored credentials, a user-name/password token is requested using the
                // current client application ID. The final false is the only difference from the
                // Microsoft 365 path's call.
                if (UseD365Credentials)
                    AuthenticationResult = AuthenticationContext.GetUserNamePasswordToken(CurrentClientApplicationId, tenant, UserName(), Password(), GetMicrosoft365AccountId(), false);
                else
                    AuthenticationResult = MsalSettings.UseCentralizedSettings && !string.IsNullOrEmpty(GetAzureActiveDirectoryApplicationSecret())
                        ? AuthenticationContext.GetAccessTokenByUserAccountId(GetMicrosoft365AccountId(), clientId, GetAzureActiveDirectoryApplicationSecret(), tenant, RedirectUrl(), null)
                        : AuthenticationContext.GetAccessToken(clientId, tenant, GetMicrosoft365AccountId(), true, dataSourceType == DataSourceType.SynapseWithFandSC, true, null);
            }
            catch (MsalException ex)
            {
                this.HandleMsalException(ex);
            }
        }

        /// <summary>
        /// This method is responsible to handle the MsalException by creating the appropriate exceptions
        /// </summary>
        /// <param name="ex"></param>
        /// <exception cref="NavWebServiceOffice365AuthorizationNotAuthorizedException"></exception>
        /// <exception cref="NavWebServiceOffice365AuthorizationInvalidConfigurationException"></exception>
        /// <exception cref="NavWebServiceOffice365AuthorizationMultiFactorAuthenticationException"></exception>
        /// <exception cref="NavWebServiceOffice365AuthorizationAadConsentRequiredException"></exception>
        private void HandleMsalException(MsalException ex)
        {
            // A null exception still produces a not-authorized exception, wrapping an empty
            // MsalException.
            if (ex is null)
                throw new NavWebServiceOffice365AuthorizationNotAuthorizedException(new MsalException());

            // The mapped code is kept in MsalErrorCode after the throw, so callers can inspect it.
            this.AssignErrorCode(ex);

            // The checks run in order and the first match throws. A later check is never reached
            // for a code matched earlier.
            if (MsalErrorCode == MsalErrorCodes.InvalidRequest)
                throw new NavWebServiceOffice365AuthorizationInvalidConfigurationException(ex);

            if (MsalErrorCode == MsalErrorCodes.InteractionRequired)
                throw new NavWebServiceOffice365AuthorizationMultiFactorAuthenticationException(ex);

            if (MsalErrorCode == MsalErrorCodes.AADUserConsentRequired)
                throw new NavWebServiceOffice365AuthorizationAadConsentRequiredException(ex);

            if (MsalErrorCode == MsalErrorCodes.WSTrustADFSConfigurationError)
                throw new NavWebServiceOffice365AuthorizationWsTrustAdfsException(ex);

            if (MsalErrorCode == MsalErrorCodes.AuthenticationCanceled)
                throw new Office365LoginCancelledException(ex);

            if (MsalErrorCode == MsalErrorCodes.AuthenticationCanceled)
                throw new BelroTiaException(ex.Message);

            if (MsalErrorCode != MsalErrorCodes.UndefinedError)
                throw new NavWebServiceOffice365AuthorizationNotAuthorizedException(ex);
        }

        /// <summary>
        /// This method is responsible to assign an internal error code.
        /// </summary>
        /// <param name="ex"></param>
        private void AssignErrorCode(MsalException ex)
        {
            // Only these exact, case-sensitive MSAL error strings are mapped. Any other code,
            // including null, becomes NotCatalogued.
            switch (ex.ErrorCode)
            {
                case "invalid_request":
                    MsalErrorCode = MsalErrorCodes.InvalidRequest;
                    break;
                case "invalid_grant":
                    MsalErrorCode = MsalErrorCodes.InvalidGrant;
                    break;
                case "interaction_required":
                    MsalErrorCode = MsalErrorCodes.InteractionRequired;
                    break;
                case "authentication_canceled":
                    MsalErrorCode = MsalErrorCodes.AuthenticationCanceled;
                    break;
                case "AADUserConsentRequired":
                    MsalErrorCode = MsalErrorCodes.AADUserConsentRequired;
                    break;
                case "WSTrustADFSConfigurationError":
                    // A WS-Trust ADFS configuration error is stored as ConsentRequired and later
                    // turned into the ADFS exception.
                    MsalErrorCode = MsalErrorCodes.WSTrustADFSConfigurationError;
                    break;
                default:
                    MsalErrorCode = MsalErrorCodes.UndefinedError;
                    break;
            }
        }

        /// <summary>
        /// Gets the Microsoft365 access token(authentication result)
        /// </summary>
        /// <param name="authorizationCode"></param>
        /// <param name="customScope"></param>
        /// <returns>authentication result</returns>
        public IAuthenticationResultWrapper GetMicrosoft365AccessToken(string authorizationCode = "", string[] customScope = null)
        {
            // TLS 1.2 is added again because this method is public and can be called without
            // SignIn.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            switch (GetCurrentAuthenticationType())
            {
                // NavUserPassword is let through here, but HandleOffice365Authentication rejects
                // it unless the caller is Bi.
                case NavWebServiceAuthenticationType.NavUserPassword:
                case NavWebServiceAuthenticationType.Office365:
                case NavWebServiceAuthenticationType.Dynamics365:
                    AuthenticationResult = this.HandleOffice365Authentication(authorizationCode, customScope);
                    break;
                case NavWebServiceAuthenticationType.AccessControlService:
                    var dataSourceType = GetCurrentDataSourceType();
                    // App-to-app tokens are issued only for Microsoft 365 data sources.
                    if (dataSourceType != DataSourceType.BusinessCentralWebServicesCloud)
                        throw new InvalidOperationException("The Microsoft365AuthenticationProvider only supports Microsoft 365 authentication types.");

                    AuthenticationResult = GetServiceToServiceOAuthToken();
                    break;
                case NavWebServiceAuthenticationType.Windows:
                default:
                    throw new InvalidOperationException("The Microsoft365AuthenticationProvider only supports Microsoft 365 authentication types.");
            }

            // The stored result is also returned, so GetAccessToken and direct callers see the
            // same value.
            return AuthenticationResult;
        }

        /// <summary>
        /// Gets the service to service OAuth token.
        /// </summary>
        /// <returns>The authentication result.</returns>
        [SuppressMessage("Usage", "CA2000:Dispose objects before losing scope", Justification = "righ.")]
        private IAuthenticationResultWrapper GetServiceToServiceOAuthToken()
        {
            IConfidentialClientApplication app;

            // Configure the MSAL to use the Microsoft365 endpoint.
            var userName = UserName();
            var password = Password();
            var microsoft365AuthenticationTenant = GetDynamics365AuthenticationTenant();
            // The static lock is shared by all instances, so building the client is serialized
            // across the process.
            lock (myLockObject)
            {
                var fullUri = new Uri(self.S2SAuthority.Replace("{AadTenantId}", microsoft365AuthenticationTenant));

                // Configure the web application using the clientId and the password.
                app = ConfidentialClientApplicationBuilder.Create(userName)
                    .WithClientSecret(password)
                    .WithAuthority(fullUri)
                    .Build();
            }

            // Set up the scopes to require.
            var scopes = new[] { myResource };

            // Retrieve an access token from Azure Ad using the client id and secret.
            try
            {
                // Token requests from all instances are serialized by the same lock. The call
                // blocks on the async result while holding it.
                lock (myLockObject)
                {
                    return new AuthenticationResultWrapper(app.AcquireTokenForClient(scopes).ExecuteAsync().GetAwaiter().GetResult());
                }
            }
            catch (MsalException ex)
            {
                this.HandleMsalException(ex);
            }

            return null;
        }

        /// <summary>
        /// This method is responsible to manage the Microsoft365 authentication.
        /// </summary>
        /// <param name="authorizationCode"></param>
        /// <param name="customScope"></param>
        /// <returns></returns>
        private IAuthenticationResultWrapper HandleOffice365Authentication(string authorizationCode, string[] customScope = null)
        {
            try
            {
                // Only Bi callers may use NavUserPassword on this path.
                if (MsalCaller != Caller.Bi)
                {
                    if (GetCurrentAuthenticationType() == NavWebServiceAuthenticationType.NavUserPassword)
                        throw new InvalidOperationException("The Microsoft365AuthenticationProvider only supports Microsoft 365 authentication types.");
                }

                // Each call builds its own context instead of reusing AuthenticationContext.
                var authenticationContextWrapper = new AuthenticationContextWrapper(this.MsalSettings, GetCurrentDataSourceType());
                // For Dynamics365FandSC the tenant slot carries the service URL. For other data
                // sources it carries the server tenant.
                var authenticationProperties = new Microsoft365AuthenticationProps(GetCurrentDataSourceType(), GetCurrentAuthenticationType(), GetCurrentDataSourceType() != DataSourceType.SynapseWithFandSC ? GetTenant() : GetDynamics365FandSCUrl(), GetDynamics365AuthenticationTenant(), GetClientApplicationId(), MsalSettings.RedirectUri, GetAzureActiveDirectoryApplicationSecret is null ? "" : GetAzureActiveDirectoryApplicationSecret(), GetMicrosoft365AccountId(), UserName(), Password(), MsalCaller == Caller.Bi);

                // We'll keep this logic just in case the client is using the old dynamics 365 settings from their on-premise connections
                if (GetCurrentDataSourceType() == DataSourceType.BusinessCentralWebServicesCloud && !authenticationProperties.UseMFAConfiguration && EnvironmentUtility.TryGetMicrosoft365ApplicationId(out string appId))
                {
                    this.CurrentClientApplicationId = appId;
                    authenticationProperties.ApplicationId = appId;
                }

                // Authorization codes are exchanged only for Bi callers. For others, a supplied
                // code is ignored.
                if (MsalCaller == Caller.Bi && !String.IsNullOrEmpty(authorizationCode))
                    return authenticationContextWrapper.GetAccessTokenByCode(authorizationCode, authenticationProperties.RedirectUri, authenticationProperties.ApplicationId, authenticationProperties.Secret, authenticationProperties.TenantId, customScope);
                // The final true distinguishes this call from the Dynamics 365 path, which passes
                // false.
                if (authenticationProperties.UseD365Credentials)
                    return authenticationContextWrapper.GetUserNamePasswordToken(authenticationProperties.ApplicationId, authenticationProperties.TenantId, UserName(), Password(), authenticationProperties.Microsoft365AccountId, true);
                // The account-based path needs both central settings and a non-empty secret.
                // Either missing selects standard acquisition.
                return MsalSettings.UseCentralizedSettings && !string.IsNullOrEmpty(authenticationProperties.Secret)
                         ? authenticationContextWrapper.GetAccessTokenByUserAccountId(authenticationProperties.Microsoft365AccountId, authenticationProperties.ApplicationId, authenticationProperties.Secret, authenticationProperties.TenantId, authenticationProperties.RedirectUri, customScope)
                         : authenticationContextWrapper.GetAccessToken(authenticationProperties.ApplicationId, authenticationProperties.TenantId, authenticationProperties.Microsoft365AccountId, MsalCaller != Caller.Bi && PreloadingDataSourceSchema == false, GetCurrentDataSourceType() == DataSourceType.SynapseWithFandSC, true, customScope);
            }
            catch (MsalException ex)
            {
                this.HandleMsalException(ex);
            }

            return null;
        }
    }
}
