using Telrirex.Data.Shared.SynapseWithFandSC;
using Jet.Encryption;
using Telrirex.Services.Shared.Models;
using GartaDex;
using System;
using System.Globalization;
using System.Linq;

namespace Telrirex.Data.Shared.Nav
{
    /// <summary>
    /// Microsoft365 authentication properties
    /// </summary>
    internal class Microsoft365AuthenticationProps
    {
        // If Dynamics 365 is provided or it's SaaS use Dynamics 365 as authentication type for web services
        // Else use Windows if the the D365 credentials are not provided to use the secondary authentication 
        public NavWebServiceAuthenticationType AuthenticationType { get; set; }
        // Used as authentication type when the credentials are provided in the JET DataSource configuration instead of Dynamics 365
        public NavWebServiceAuthenticationType SecondaryAuthenticationType { get; set; }
        /// <summary>
        /// Overwritten with the Dynamics 365 tenant when that type is chosen and the MFA
        /// configuration is not in use.
        /// </summary>
        public string TenantId { get; set; }
        public string Dynamics365TenantId { get; set; }
        public string ApplicationId { get; set; }
        public string RedirectUri { get; set; }
        public string Secret { get; set; }
        public string Microsoft365AccountId { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }
        // Indicate when D365 (Dynamics 365) credentials will be used ("UserId" and "Password" fields have both values)
        public bool UseD365Credentials { get; set; }
        // Indicate when credentials from Microsoft 365 MFA configuration (Azure) will be used (ApplicationId/TenantId)
        public bool UseMFAConfiguration { get; set; }
        /// <summary>
        /// Only filled by the scopes constructor; the other constructors leave it null.
        /// </summary>
        public string[] Scopes { get; set; }

        public Microsoft365AuthenticationProps(DataSourceType dataSourceType, DataSourceSettings settings, string redirectUri, bool callerIsJetHub)
        {
            // Only the plain Synapse type defaults to Dynamics 365; every other type, including
            // SynapseWithFandSC, starts as Office 365.
            AuthenticationType = dataSourceType == DataSourceType.SynapseWithFandSC ? NavWebServiceAuthenticationType.Dynamics365 : NavWebServiceAuthenticationType.Office365;

            // Each setting is looked up by name; a missing setting gives null rather than
            // throwing.
            Microsoft365AccountId = settings.Settings.FirstOrDefault(s => s.Name == nameof(SynapseWithFandSCDataSourceInfo.Microsoft365UserAccountId))?.Value;

            TenantId = settings.Settings.FirstOrDefault(s => s.Name == nameof(SynapseWithFandSCDataSourceInfo.Office365AzureActiveDirectoryTenantId))?.Value;
            Dynamics365TenantId = settings.Settings.FirstOrDefault(s => s.Name == nameof(SynapseWithFandSCDataSourceInfo.Dynamics365AuthenticationTenant))?.Value;
            ApplicationId = settings.Settings.FirstOrDefault(s => s.Name == nameof(SynapseWithFandSCDataSourceInfo.Office365ClientApplicationId))?.Value;
            RedirectUri = redirectUri;
            // Taken as stored, with no decryption, unlike the other constructors, which decrypt
            // the secret they are given.
            Secret = settings.Settings.FirstOrDefault(s => s.Name == "Microsoft365AzureActiveDirectorySecret")?.Value;

            UserId = settings.Settings.FirstOrDefault(s => s.Name == "UserId")?.Value;
            Password = settings.Settings.FirstOrDefault(s => s.Name == "Password")?.Value;

            var dataSourceAuthenticationType = settings.Settings.FirstOrDefault(s => s.Name == nameof(SynapseWithFandSCDataSourceInfo.AuthenticationType))?.Value;

            AssignAdditionalParameters(dataSourceAuthenticationType, Dynamics365TenantId, callerIsJetHub);
        }

        /// <summary>
        /// Called from OAuthenticate because we just have the DataSourceInfo
        /// </summary>
        /// <param name="dataSourceType">Data sources <see cref="DataSourceType"/></param>
        /// <param name="authenticationType">Authentication method <see cref="NavWebServiceAuthenticationType"/></param>
        /// <param name="tenantId">Azure active directory microsoft 365 tenant id for microsoft financials</param>
        /// <param name="dynamics365TenantId">Azure active directory microsoft 365 tenant id for dynamics365</param>
        /// <param name="applicationId">Azure active directory microsoft 365 application id</param>
        /// <param name="redirectUri">The redirect for authentication result</param>
        /// <param name="secret">Azure active director secret key (used when clients use secret keys instead of password)</param>
        /// <param name="microsoft365AccountId">Account name used in microsoft 365 authentication</param>
        /// <param name="userId">User for accessing data sources (Used for D365 on cloud or OnPremise)</param>
        /// <param name="password">Password for accessing data sources (Used for D365 on cloud or OnPremise)</param>
        /// <param name="callerIsJetHub">Indicates if the caller assembly is Jet or not</param>
        public Microsoft365AuthenticationProps(DataSourceType dataSourceType, NavWebServiceAuthenticationType authenticationType, string tenantId, string dynamics365TenantId, string applicationId, string redirectUri, string secret, string microsoft365AccountId, string userId, string password, bool callerIsJetHub)
        {
            AuthenticationType = dataSourceType == DataSourceType.SynapseWithFandSC ? NavWebServiceAuthenticationType.Dynamics365 : NavWebServiceAuthenticationType.Office365;

            Microsoft365AccountId = microsoft365AccountId;

            TenantId = tenantId;
            Dynamics365TenantId = dynamics365TenantId;
            ApplicationId = applicationId;
            RedirectUri = redirectUri;
            Secret = secret?.Decrypt();

            UserId = userId;
            Password = password;

            // The enum is wrapped in a SettingValue so both constructors share one comparison path
            // in AssignAdditionalParameters.
            AssignAdditionalParameters(new SettingValue<string>(authenticationType.ToString(), SettingScope.Shared), Dynamics365TenantId, callerIsJetHub);
        }

        /// <summary>
        /// Called from OAuthenticate because we just have the DataSourceInfo
        /// </summary>
        /// <param name="tenantId">Azure active directory microsoft 365 tenant id</param>
        /// <param name="applicationId">Azure active directory microsoft 365 application id</param>
        /// <param name="redirectUri">The redirect for authentication result</param>
        /// <param name="secret">Azure active director secret key (used when clients use secret keys instead of password)</param>
        /// <param name="microsoft365AccountId">Account name used in microsoft 365 authentication</param>
        /// <param name="scopes">The scopes required by the application</param>
        public Microsoft365AuthenticationProps(string tenantId, string applicationId, string redirectUri, string secret, string microsoft365AccountId, string[] scopes)
        {
            // No secondary credentials are set up here, so UseD365Credentials and
            // UseMFAConfiguration stay false.
            AuthenticationType = NavWebServiceAuthenticationType.Dynamics365;

            Microsoft365AccountId = microsoft365AccountId;

            TenantId = tenantId;
            // A single tenant serves both roles in this path.
            Dynamics365TenantId = tenantId;
            ApplicationId = applicationId;
            RedirectUri = redirectUri;
            Secret = secret?.Decrypt();
            Scopes = scopes;
        }

        private void AssignAdditionalParameters(SettingValue<string> authenticationType, string dynamics365TenantId, bool callerIsJetHub)
        {
            // The MFA configuration needs a tenant and an application id; when called from JetHub,
            // a secret is also required. For example, with tenant and app set but no secret, it is
            // true for other callers and false for JetHub.
            UseMFAConfiguration = !string.IsNullOrEmpty(TenantId) && !string.IsNullOrEmpty(ApplicationId) && ((callerIsJetHub && !string.IsNullOrEmpty(Secret)) || !callerIsJetHub);

            // This must run after UseMFAConfiguration is set, since the tenant swap depends on it.
            if (authenticationType == NavWebServiceAuthenticationType.Dynamics365.ToString())
            {
                TenantId = !UseMFAConfiguration && !string.IsNullOrEmpty(dynamics365TenantId) ? dynamics365TenantId : TenantId;
            }

            // Dynamics 365 only falls back to user and password when both are present; with either
            // one empty, no secondary type is set and UseD365Credentials stays false.
            if (authenticationType == NavWebServiceAuthenticationType.Dynamics365.ToString() && !string.IsNullOrEmpty(UserId) && !string.IsNullOrEmpty(Password))
            {
                SecondaryAuthenticationType = NavWebServiceAuthenticationType.NavUserPassword;
                UseD365Credentials = true;
            }
            else if (authenticationType == NavWebServiceAuthenticationType.NavUserPassword.ToString())
            {
                SecondaryAuthenticationType = NavWebServiceAuthenticationType.NavUserPassword;
                UseD365Credentials = true;
            }
            else if (authenticationType == NavWebServiceAuthenticationType.Windows.ToString())
            {
                SecondaryAuthenticationType = NavWebServiceAuthenticationType.Windows;
                UseD365Credentials = true;
            }
        }
    }
    /// <summary>
    /// Represents a Microsoft Dynamics NAV Extension
    /// </summary>
    public struct NavExtensionDetails
    {
        /// <summary>
        /// Type of Language/Region of this NAV Extension
        /// </summary>
        public int LCID { get; private set; }

        /// <summary>
        /// Gets or sets the name of the extension, as displayed in the NAV Server
        /// </summary>
        public string ExtensionName { get; private set; }

        /// <summary>
        /// FileName of the NAV Extension, the file encompasses only the object definition, not the language definition
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Name of the NAV Extension language pack file, the file encapsulates only the language definition of the extension in this language.  Since languages can be dependent, this file name may not always be defined
        /// </summary>
        public string LanguagePackName { get; private set; }

        /// <summary>
        /// Gets a NAV Extension containing no extention code (useful for generating the code for a new NAV Object)
        /// </summary>
        public static readonly NavExtensionDetails NoLoadExtension = new NavExtensionDetails(0, "", "", "");

        /// <summary>
        /// Initializes a new instance of <see cref="NavExtensionDetails"/>
        /// </summary>
        /// <param name="lcid"></param>
        /// <param name="extname"></param>
        /// <param name="filename"></param>
        /// <param name="langpack"></param>
        public NavExtensionDetails(int lcid, string extname, string filename, string langpack)
            : this()
        {
            LCID = lcid;
            ExtensionName = extname;
            FileName = filename;
            LanguagePackName = langpack;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            // A boxed value of any other type, or null, is never equal.
            if (!(obj is NavExtensionDetails))
                return false;

            var that = (NavExtensionDetails)obj;
            // Names are compared with IsEquivalentTo, not with ordinal equality.
            return LCID == that.LCID && ExtensionName.IsEquivalentTo(that.ExtensionName) && FileName.IsEquivalentTo(that.FileName) && LanguagePackName.IsEquivalentTo(that.LanguagePackName);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current <see cref="NavExtensionDetails"/>.</returns>
        public override int GetHashCode()
        {
            // Only LCID is hashed, so equal instances always share a hash while the name
            // comparisons are left to Equals.
            return LCID.GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="String"/> that represents the current <see cref="NavExtensionDetails"/>.
        /// </summary>
        /// <returns>A <see cref="String"/> that represents the current <see cref="NavExtensionDetails"/>.</returns>
        public override string ToString()
        {
            // No Load Extension will not have a display name
            if (Equals(NoLoadExtension))
                return ExtensionName;

            // Throws if LCID is not a culture known to the system; NoLoadExtension, with LCID 0,
            // is returned before it reaches this line.
            var li = new CultureInfo(LCID);
            return ExtensionName + " - " + li.DisplayName;
        }
    }
}
