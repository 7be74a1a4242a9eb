/*
 * Supplies the string keys for data-source connection and display settings as compile-time
 * constants, so every piece of code that names a setting uses one shared spelling. Each value is
 * spelled exactly like its identifier, so a key's text can be read straight off the code. The
 * class holds no state and has no methods; its only role is to keep one spelling per key. Most
 * keys sit inside the region and two sit after it, but regions carry no meaning to the compiler.
 */
using GartaDex.Attributes;

namespace GartaDex
{
    /// <summary>
    /// With no access modifier the class is internal, so only this assembly can use these names.
    /// Because the members are const, their text is copied into each use when compiled, and a
    /// changed value no longer equals text written under the old spelling.
    /// </summary>
    static class DataSourceSettingName
    {
        #region Conexion Settings
        /// <summary>
        /// Keys run roughly alphabetically but not strictly, and declaration order has no effect,
        /// so a new key can go anywhere. Giving one value to two names, however, would make those
        /// two names the same key.
        /// </summary>
        public const string AdoConnectionString = "AdoConnectionString";
        public const string AICollectionId = "AICollectionId";
        public const string AICollectionLastConfigured = "AICollectionLastConfigured";
        public const string AuthenticationType = "AuthenticationType";
        public const string BlankFilterMatchesNull = "BlankFilterMatchesNull";
        public const string BudgetUploadForm = "BudgetUploadForm";
        public const string CacheSize = "CacheSize";
        public const string CaseSensitiveSchema = "CaseSensitiveSchema";
        public const string CFrontDirectory = "CFrontDirectory";
        public const string CFrontTempFilesDirectory = "CFrontTempFilesDirectory";
        public const string CommandTimeout = "CommandTimeout";
        public const string CommitCache = "CommitCache";
        public const string ClientPath = "ClientPath";
        public const string DatabaseIsBusinessCentral = "DatabaseIsBusinessCentral";
        public const string DefaultCompany = "DefaultCompany";
        /// <summary>
        /// Database and DatabaseName are distinct keys with distinct text, as are Server and
        /// HostName, Port and PortNumber, and Timeout, CommandTimeout and WebServiceTimeout; none
        /// is an alias of another.
        /// </summary>
        public const string Database = "Database";
        public const string DatabaseName = "DatabaseName";
        public const string DataSourceName = "DataSourceName";
        public const string DateFormat = "DateFormat";
        /// <summary>
        /// DatePrefix and DateSuffix, like the Quote, EscapePercent and EscapeUnderscore keys
        /// below, come in prefix and suffix pairs; each half is its own key and is looked up on its
        /// own.
        /// </summary>
        public const string DatePrefix = "DatePrefix";
        public const string DateSuffix = "DateSuffix";
        public const string DBTrue = "DBTrue";
        public const string DBFalse = "DBFalse";
        public const string DisplayEmptyTables = "DisplayEmptyTables";
        public const string DisplayFavorites = "DisplayFavorites";
        public const string DisplayRecordCount = "DisplayRecordCount";
        public const string Domain = "Domain";
        public const string DrilldownServer = "DrilldownServer";
        public const string DrilldownType = "DrilldownType";
        public const string DrilldownUsesSsl = "DrilldownUsesSsl";
        public const string DropFormat = "DropFormat";
        public const string DynamicsDb = "DynamicsDb";
        public const string EscapePercentPrefix = "EscapePercentPrefix";
        public const string EscapePercentSuffix = "EscapePercentSuffix";
        public const string EscapeUnderscorePrefix = "EscapeUnderscorePrefix";
        public const string EscapeUnderscoreSuffix = "EscapeUnderscoreSuffix";
        public const string FriendlyGroupName = "FriendlyGroupName";
        public const string FriendlyNameDisplayFormat = "FriendlyNameDisplayFormat";
        public const string FriendlyNames = "FriendlyNames";
        public const string IisUserDomain = "IisUserDomain";
        public const string IisUserName = "IisUserName";
        public const string IisUserPassword = "IisUserPassword";
        public const string Instance = "Instance";
        public const string IsMultitenant = "IsMultitenant";
        public const string KeyAlgorithm = "KeyAlgorithm";
        public const string LanguageModuleDirectory = "LanguageModuleDirectory";
        public const string LCID = "LCID";
        public const string LikePercent = "LikePercent";
        public const string LikeUnderscore = "LikeUnderscore";
        public const string LookupSelectsValueKeys = "LookupSelectsValueKeys";
        public const string MaxMessageSize = "MaxMessageSize";
        public const string MaxRequestDuration = "MaxRequestDuration";
        /// <summary>
        /// The MultitenantApp keys repeat the plain AuthenticationType, CommandTimeout, Database,
        /// Domain, Password, Server and UserId keys under a prefix, so they name a second, separate
        /// set of connection values.
        /// </summary>
        public const string MultitenantAppAuthenticationType = "MultitenantAppAuthenticationType";
        public const string MultitenantAppCommandTimeout = "MultitenantAppCommandTimeout";
        public const string MultitenantAppDatabase = "MultitenantAppDatabase";
        public const string MultitenantAppDomain = "MultitenantAppDomain";
        public const string MultitenantAppPassword = "MultitenantAppPassword";
        public const string MultitenantAppServer = "MultitenantAppServer";
        public const string MultitenantAppUserId = "MultitenantAppUserId";
        public const string NavPassword = "NavPassword";
        public const string NavUserId = "NavUserId";
        public const string NetType = "NetType";
        public const string Office365AzureActiveDirectoryTenantId = "Office365AzureActiveDirectoryTenantId";
        public const string Office365ClientApplicationId = "Office365ClientApplicationId";
        public const string Office365ClientApplicationUri = "Office365ClientApplicationUri";
        public const string Office365ServerApplicationIdUri = "Office365ServerApplicationIdUri";
        /// <summary>
        /// The Dynamics365 keys follow the Office365 block rather than their alphabetical place,
        /// which has no effect on how they are used.
        /// </summary>
        public const string Dynamics365AuthenticationTenant = "Dynamics365AuthenticationTenant";
        public const string Dynamics365FandSCUrl = "Dynamics365FandSCUrl";
        public const string Dynamics365FandSCClientID = "Dynamics365FandSCClientID";
        public const string PageSize = "PageSize";
        /// <summary>
        /// Holds only the key's name; the text here is the word itself, not any credential.
        /// </summary>
        public const string Password = "Password";
        public const string PivotTableDrilldownLimit = "PivotTableDrilldownLimit";
        public const string Port = "Port";
        public const string QuotePrefix = "QuotePrefix";
        public const string QuoteSuffix = "QuoteSuffix";
        public const string RoleTailoredClientDrilldownPort = "RoleTailoredClientDrilldownPort";
        public const string RoleTailoredClientInstance = "RoleTailoredClientInstance";
        public const string Server = "Server";
        public const string ServerType = "ServerType";
        public const string ShowBinaryFieldsInDrilldown = "ShowBinaryFieldsInDrilldown";
        public const string TableListFilter = "TableListFilter";
        public const string TenantId = "TenantId";
        public const string Timeout = "Timeout";
        public const string TrimFormatString = "TrimFormatString";
        public const string TrimTrailingSpaces = "TrimTrailingSpaces";
        public const string UnicodeLiteralEscape = "UnicodeLiteralEscape";
        public const string UserId = "UserId";
        public const string UserRoleType = "UserRoleType";
        public const string WebClientDrilldownInstance = "WebClientDrilldownInstance";
        public const string WebClientDrilldownPort = "WebClientDrilldownPort";
        public const string WebClientDrilldownRegionFormat = "WebClientDrilldownRegionFormat";
        public const string WebServiceCodeunit = "WebServiceCodeunit";
        public const string WebServiceInstance = "WebServiceInstance";
        public const string WebServicePort = "WebServicePort";
        public const string WebServiceServer = "WebServiceServer";
        public const string WebServiceTimeout = "WebServiceTimeout";
        public const string WebServiceUsesSsl = "WebServiceUsesSsl";
        public const string WindowsAuthentication = "WindowsAuthentication";
        public const string UseNoLockHint = "UseNoLockHint";
        public const string UseSoapEnabled = "UseSoapEnabled";
        public const string UseOdataEnabled = "UseOdataEnabled";
        public const string HostName = "HostName";
        public const string PortNumber = "PortNumber";
        public const string SqlAuthenticationMethod = "SqlAuthenticationMethod";
        #endregion Conexion Settings
        /// <summary>
        /// These two keys sit outside the region but belong to the same class and are used the same
        /// way; only their text matters.
        /// </summary>
        public const string Microsoft365UserAccountId = "Microsoft365UserAccountId";
        /// <summary>
        /// Like the other keys, this constant holds only the setting's name, never a stored value.
        /// </summary>
        public const string Microsoft365AzureActiveDirectorySecret = "Microsoft365AzureActiveDirectorySecret";
    }
}
