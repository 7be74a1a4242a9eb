using System;
using System.Reflection;

namespace Telrirex.PlatformIntegration.Models.Configs
{
    /// <summary>
    /// Reads settings by property name from the shared platform settings, converting text to
    /// arrays, booleans and integers.
    /// </summary>
    public class FileCloudConfigurationVariables : ICloudConfigurationVariables
    {
        private readonly Func<string, string> myDecryptFunction;

        /// <summary>
        /// Instantiates an instance of the <see cref="FileCloudConfigurationVariables" /> class.
        /// </summary>
        /// <param name="assemblyPath">The assembly path.</param>
        public FileCloudConfigurationVariables(string assemblyPath) : this(assemblyPath, null)
        {
        }

        /// <summary>
        /// Instantiates an instance of the <see cref="FileCloudConfigurationVariables" /> class.
        /// </summary>
        /// <param name="decryptFunction">The decrypt function.</param>
        public FileCloudConfigurationVariables(Func<string, string> decryptFunction) : this(Assembly.GetExecutingAssembly().Location, decryptFunction)
        {
        }

        /// <summary>
        /// Instantiates an instance of the <see cref="FileCloudConfigurationVariables" /> class.
        /// </summary>
        /// <param name="assemblyPath">The assembly path.</param>
        /// <param name="decryptFunction">The decrypt function.</param>
        public FileCloudConfigurationVariables(string assemblyPath, Func<string, string> decryptFunction)
        {
            // With no decrypt function given, an identity function is used, so an encoded value is
            // returned exactly as stored.
            myDecryptFunction = decryptFunction ?? (s => s);
        }

        /// <summary>
        /// Gets the platform environment target.
        /// </summary>
        /// <value>The platform environment target.</value>
        public string PlatformEnvironmentTarget => GetValueAsString(nameof(PlatformEnvironmentTarget));

        /// <summary>
        /// Gets the client identifier.
        /// </summary>
        /// <value>The client identifier.</value>
        public string ClientId => GetValueAsString(nameof(ClientId));

        /// <summary>
        /// Gets the tenant identifier.
        /// </summary>
        /// <value>The tenant identifier.</value>
        public string TenantId => GetValueAsString(nameof(TenantId));

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public string Instance => GetValueAsString(nameof(Instance));

        /// <summary>
        /// Gets the policy.
        /// </summary>
        /// <value>The policy.</value>
        public string Policy => GetValueAsString(nameof(Policy));

        /// <summary>
        /// Gets the client secret.
        /// </summary>
        /// <value>The client secret.</value>
        public string ClientSecret => GetValueAsString(nameof(ClientSecret), true);

        /// <summary>
        /// Gets the user login scopes.
        /// </summary>
        /// <value>The user login scopes.</value>
        public string[] UserLoginScopes => GetValueAsStringArray(nameof(UserLoginScopes));

        /// <summary>
        /// Gets the product API scopes.
        /// </summary>
        /// <value>The product API scopes.</value>
        public string[] ProductApiScopes => GetValueAsStringArray(nameof(ProductApiScopes));

        /// <summary>
        /// Gets the AI API scopes.
        /// </summary>
        /// <value>The AI API scopes.</value>
        public string[] AiApiScopes => GetValueAsStringArray(nameof(AiApiScopes));

        /// <summary>
        /// Gets the AI URL.
        /// </summary>
        /// <value>The ai URL.</value>
        public string AiUrl => GetValueAsString(nameof(AiUrl));
        
        /// <summary>
        /// Gets the ai analyst URL.
        /// </summary>
        /// <value>The ai analyst URL.</value>
        public string AiAnalystUrl => GetValueAsString(nameof(AiAnalystUrl));

        /// <summary>
        /// Gets the ai report assist URL.
        /// </summary>
        public string AiReportAssistUrl => GetValueAsString(nameof(AiReportAssistUrl));

        public string ProductApiUri => GetValueAsString(nameof(ProductApiUri));

        public string ProductName => GetValueAsString(nameof(ProductName));

        /// <summary>
        /// Gets the login URL.
        /// </summary>
        /// <value>The login URL.</value>
        public string LoginUrl => string.Format(GetValueAsString(nameof(LoginUrl)), TenantId);

        /// <summary>
        /// Gets the open id URL.
        /// </summary>
        /// <value>The open id URL.</value>
        public string OpenIdUrl => string.Format(GetValueAsString(nameof(OpenIdUrl)), TenantId);

        /// <summary>
        /// Gets the redirect URI.
        /// </summary>
        /// <value>The redirect URI.</value>
        public string RedirectUri => GetValueAsString(nameof(RedirectUri));

        /// <summary>
        /// Gets the panel URL.
        /// </summary>
        /// <value>The panel URL.</value>
        public string PanelUrl => GetValueAsString(nameof(PanelUrl));

        /// <summary>
        /// Gets a value indicating whether [cache token locally].
        /// </summary>
        /// <value><c>true</c> if [cache token locally]; otherwise, <c>false</c>.</value>
        public bool CacheTokenLocally => GetValueAsBoolean(nameof(CacheTokenLocally));

        /// <summary>
        /// Gets the cache token path.
        /// </summary>
        /// <value>The cache token path.</value>
        public string CacheTokenPath => GetValueAsString(nameof(CacheTokenPath));

        /// <summary>
        /// Gets the timeout.
        /// </summary>
        /// <value>The timeout.</value>
        public int Timeout => GetValueAsInt(nameof(Timeout));

        /// <summary>
        /// Gets a value indicating whether [logging].
        /// </summary>
        /// <value><c>true</c> if [logging]; otherwise, <c>false</c>.</value>
        public bool Logging => GetValueAsBoolean(nameof(Logging));

        /// <summary>
        /// Gets the user maintenance URL.
        /// </summary>
        /// <value>The user maintenance URL.</value>
        public string UserMaintenanceUrl => GetValueAsString(nameof(UserMaintenanceUrl));

        /// <summary>
        /// Gets the app registration URL.
        /// </summary>
        /// <value>The app registration URL.</value>
        public string AppRegistrationUrl => GetValueAsString(nameof(AppRegistrationUrl));

        /// <summary>
        /// Gets the belrotia online data source URL.
        /// </summary>
        /// <value>The belrotia online data source URL.</value>
        public string BelroTiaOnlineDataSourceUrl => GetValueAsString(nameof(BelroTiaOnlineDataSourceUrl));

        /// <summary>
        /// Gets the Access Reports Center URL.
        /// </summary>
        public string AccessReportsCenterUrl => GetValueAsString(nameof(AccessReportsCenterUrl));

        /// <summary>
        /// Gets the Access Reports Center Reports page URL.
        /// </summary>
        public string AccessReportsCenterReportsPageUrl => GetValueAsString(nameof(AccessReportsCenterReportsPageUrl));

        /// <summary>
        /// Gets the Angle Professional scopes.
        /// </summary>
        public string[] AngleProfessionalScopes => GetValueAsStringArray(nameof(AngleProfessionalScopes));

        /// <summary>
        /// Gets the Angles Professional URL.
        /// </summary>
        public string AnglesProfessionalUrl => GetValueAsString(nameof(AnglesProfessionalUrl));

        /// <summary>
        /// Gets the Angle Professional product name.
        /// </summary>
        public string AngleProfessionalProductName => GetValueAsString(nameof(AngleProfessionalProductName));

        /// <summary>
        /// Gets the value as string.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="isEncoded">if set to <c>true</c> [is encoded].</param>
        /// <returns>System.String.</returns>
        private string GetValueAsString(string key, bool isEncoded = false)
        {
            // Every call reloads the settings, so each property read sees the current stored value
            // and does the reload work again.
            var result = GetValue(key);

            // An empty value is never passed to the decrypt function, so a missing setting stays
            // empty instead of being decrypted.
            return isEncoded && result != string.Empty ?
                myDecryptFunction(result) :
                result;
        }

        /// <summary>
        /// Gets the value as string array.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="isEncoded">if set to <c>true</c> [is encoded].</param>
        /// <returns>System.String[].</returns>
        private string[] GetValueAsStringArray(string key, bool isEncoded = false)
        {
            var value = GetValueAsString(key, isEncoded);

            // Splitting is on bare commas with no trimming, so "a, b" gives "a" and " b"; an empty
            // value gives an empty array, never null.
            return string.IsNullOrEmpty(value) ?
                new string[] { } :
                value.Split(',');
        }

        /// <summary>
        /// Gets the value as boolean.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="isEncoded">if set to <c>true</c> [is encoded].</param>
        /// <returns><c>true</c> if the value parses as true, <c>false</c> otherwise.</returns>
        private bool GetValueAsBoolean(string key, bool isEncoded = false)
        {
            // A value that is missing or does not parse as a boolean gives false.
            bool.TryParse(GetValueAsString(key, isEncoded), out var result);

            return result;
        }

        /// <summary>
        /// Gets the value as int.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="isEncoded">if set to <c>true</c> [is encoded].</param>
        /// <returns>System.Int32.</returns>
        private int GetValueAsInt(string key, bool isEncoded = false)
        {
            // A value that is missing or does not parse as an integer gives 0.
            int.TryParse(GetValueAsString(key, isEncoded), out var result);

            return result;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>System.String.</returns>
        private string GetValue(string key)
        {
            // The reload happens before the lookup so a changed settings store is seen without
            // restarting.
            GartaDex.PlatformSettings.Instance.Reload();
            // The key must match a public property name on the settings object exactly, because
            // the lookup is case-sensitive.
            var property = GartaDex.PlatformSettings.Instance.GetType().GetProperty(key);
            // An unknown key gives an empty string rather than an exception.
            if (property == null)
                return string.Empty;
            // A property that holds null would throw here, since ToString is called on the result.
            return property.GetValue(GartaDex.PlatformSettings.Instance, null).ToString();
        }
    }
}
