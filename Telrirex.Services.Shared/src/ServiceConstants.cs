/*
 * Holds the fixed strings and numbers the service tier and its contracts share: a default port and
 * valid port range, server-name checks, the WS-Security fault identity, one nested class per
 * service with a contract name, a base URI format and operation names, and SOAP header names and
 * XML namespaces. The contract interfaces read these constants in their ServiceContract and
 * OperationContract attributes, so each value becomes part of the wire contract. The only member
 * worked out at run time is ActivationServiceUri, which decrypts a stored setting on every read.
 * Every other member is const, so its value is copied into the code that uses it at compile time,
 * and a change needs a rebuild of every assembly that reads it.
 */
using System;

namespace Telrirex.Services.Shared
{
    using System.Security.AccessControl;
    using Jet.Encryption;
    using Telrirex.Services.Shared.Properties;

    internal static class ServiceConstants
    {
        // SERVICE TIER
        public const int DefaultServiceTierPort = 7090;
        /// <summary>
        /// The leading and trailing .* let the single bracketed class sit anywhere, so the pattern
        /// matches a whole name that holds at least one listed character. The class covers
        /// backslash, slash, colon, the listed punctuation and a space, and the doubled quote in
        /// the verbatim string stands for one quote character. For example, "build server" matches
        /// because of its space, while "srv-01.local" does not, since hyphen and dot are not in the
        /// class.
        /// </summary>
        public const string IllegalServerNamePattern = @"^.*[\\/:*?""<>|,~:!@#$%^&'(){} ].*$";
        /// <summary>
        /// Holds the same characters as the pattern's class, except the space and with the colon
        /// listed once, so text built from this string does not mention spaces even though the
        /// pattern matches them; keep the two in step when a character is added or removed.
        /// </summary>
        public const string IllegalServerNameCharacters = @"\/:*?""<>|,~:!@#$%^&'(){}";

        /// <summary>
        /// Together with MaximumPort this bounds a usable TCP port number: 0 is left out, and 65535
        /// is the largest value a 16-bit port field holds. DefaultServiceTierPort, 7090, lies
        /// inside this range.
        /// </summary>
        public const int MinimumPort = 1;
        public const int MaximumPort = 65535;
        /// <summary>
        /// Together with UnauthorizedCodeFaultName this forms the qualified fault code of the
        /// WS-Security InvalidSecurity fault, and both the OASIS secext namespace and the local
        /// name must match exactly for a qualified-name comparison to succeed.
        /// </summary>
        public const string UnauthorizedCodeFaultNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        public const string UnauthorizedCodeFaultName = "InvalidSecurity";
        public const string PrinoRioSslSerialNumber = "4337343036333045453346463146373930414430";
        /// <summary>
        /// The same text is the first path segment of every BaseUri and MexHttpsUriFormat in this
        /// class.
        /// </summary>
        public const string PrinoRioWindowsServiceName = "Jet.Services";

        /// <summary>
        /// Each service class below follows one layout: Name, a Contract string, a BaseUri format
        /// and a Version, plus an Operations class of operation names. Here Contract is the Name
        /// given in the ServiceContract attribute on IActivationServiceProxy.
        /// </summary>
        internal static class ActivationServiceProxy
        {
            public const string Name = "ActivationServiceProxy";
            public const string Contract = "IActivationServiceProxy";
            public const string BaseUri = @"{0}://{1}:{2}/Jet.Services/ActivationServiceProxy/";
            public const string Version = "v1.0";

            /// <summary>
            /// No value is cached here: every read calls Decrypt on the ActivationServerUri
            /// application setting with the fixed ulong key, so code that needs the address several
            /// times should read it once into a local.
            /// </summary>
            public static string ActivationServiceUri
            {
                get => Settings.Default.ActivationServerUri.Decrypt(7585467858512702490ul);
            }

            /// <summary>
            /// These strings are the OperationContract Name values in IActivationServiceProxy, so
            /// each is that operation's name on the wire. Renaming one breaks clients built against
            /// the old name even though the C# method name stays the same.
            /// </summary>
            internal static class Operations
            {
                public const string Activate = "Activate";
                public const string GetLicenseInfo = "GetLicenseInfo";
                public const string GetActivationToken = "GetActivationToken";
                public const string GetActivationCode = "GetActivationCode";
                public const string SetActivationCode = "SetActivationCode";
            }
        }

        /// <summary>
        /// Unlike the other service classes, this one has only a BaseUri format and a Version, with
        /// no Contract string and no operation names.
        /// </summary>
        internal static class AccountsApi
        {
            public const string BaseUri = @"{0}://{1}:{2}/Jet.Services/AccountsApi/";
            public const string Version = "v1.0";
        }

        internal static class AppRegistrationService
        {
            public const string Name = "AppRegistrationService";
            public const string Contract = "IAppRegistrationService";
            public const string BaseUri = @"{0}://{1}:{2}/Jet.Services/AppRegistrationService/";
            public const string Version = "v1.0";

            /// <summary>
            /// These strings are the OperationContract Name values on IAppRegistrationService, so
            /// the same wire-compatibility rule applies as for the activation operations.
            /// </summary>
            internal static class Operations
            {
                public const string UpdateAppRegistration = "UpdateAppRegistration";
                public const string DeleteAppRegistration = "DeleteAppRegistration";
                public const string ResetAppRegistration = "ResetAppRegistration";
            }
        }
        internal static class DataSourceService
        {
            public const string Name = "DataSourceService";
            public const string Contract = "IDataSourceService";
            public const string BaseUri = @"{0}://{1}:{2}/Jet.Services/DataSourceService/";
            public const string Version = "v1.0";

            /// <summary>
            /// The AsAdmin forms are separate operation names, not a flag on the plain operations,
            /// so each pair needs two entries here and two contract methods.
            /// </summary>
            internal static class Operations
            {
                public const string SetLoggingLevel = "SetLoggingLevel";
                public const string GetLoggingLevel = "GetLoggingLevel";
                public const string ReadDataSources = "ReadDataSources";
                public const string ReadDataSourcesAsAdmin = "ReadDataSourcesAsAdmin";
                public const string ReadDataSource = "ReadDataSource";
                public const string CreateDataSource = "CreateDataSource";
                public const string CreateDataSourceAsAdmin = "CreateDataSourceAsAdmin";
                public const string UpdateDataSources = "UpdateDataSources";
                public const string UpdateDataSourcesAsAdmin = "UpdateDataSourcesAsAdmin";
                public const string UpdateDataSourceUsersAsAdmin = "UpdateDataSourceUsersAsAdmin";
                public const string AuthenticateBcDataSource = "AuthenticateBcDataSource";
                public const string DeleteDataSource = "DeleteDataSource";
                public const string DeleteDataSourceAsAdmin = "DeleteDataSourceAsAdmin";
                public const string DeleteDataSourcesAsAdmin = "DeleteDataSourcesAsAdmin";
                public const string UpdateUserDrilldownViews = "UpdateUserDrilldownViews";
                public const string ReadUserDrilldownViews = "ReadUserDrilldownViews";
                public const string SearchActiveDirectory = "SearchActiveDirectory";
                public const string UpdateIdentities = "UpdateIdentities";
                public const string AddIdentityWebPermission = "AddIdentityWebPermission";
                public const string DeleteIdentityWebPermission = "DeleteIdentityWebPermission";
                public const string UpdateWebPermissionIdentities = "UpdateWebPermissionIdentities";
                public const string ReadIdentities = "ReadIdentities";
                public const string ReadIdentitiesWithPermissions = "ReadIdentitiesWithPermissions";
                public const string DeleteUsers = "DeleteUsers";
                public const string DeleteGroups = "DeleteGroups";
                public const string CreateTableDetails = "CreateTableDetails";
                public const string ReadSingleTableDetails = "ReadSingleTableDetails";
                public const string ReadTableDetails = "ReadTableDetails";
                public const string UpdateFavorites = "UpdateFavorites";
                public const string ReadFavorites = "ReadFavorites";
                public const string ClearFavorites = "ClearFavorites";
                public const string ReadCompanies = "ReadCompanies";
                public const string AddIdentity = "AddIdentity";
                public const string ReadDataSourceAsAdmin = "ReadDataSourceAsAdmin";
                public const string ReadDatabases = "ReadDatabases";
                public const string UpdateUserPassword = "UpdateUserPassword";
                public const string ValidateMyADCredentials = "ValidateMyADCredentials";
                public const string ProcessAuthorizationCode = "ProcessAuthorizationCode";
                public const string SynchronizeConnectors = "SynchronizeConnectors";
                public const string SynchronizeConnectorsS2S = "SynchronizeConnectorsS2S";
                public const string SynchronizeConnectorsS2SB2C = "SynchronizeConnectorsS2SB2C";
                public const string RetrieveConnectors = "RetrieveConnectors";
            }
        }

        /// <summary>
        /// The Operations class holds a single name; the other members follow the shared layout.
        /// </summary>
        internal static class FileStreamService
        {
            public const string Name = "FileStreamService";
            public const string Contract = "IFileStreamService";
            public const string BaseUri = @"{0}://{1}:{2}/Jet.Services/FileStreamService/";
            public const string Version = "v1.0";

            internal static class Operations
            {
                public const string DownloadJetInstaller = "DownloadJetInstaller";
            }
        }
        internal static class MsalCacheService
        {
            public const string Name = "MsalCacheService";
            public const string Contract = "IMsalCacheService";
            public const string BaseUri = @"{0}://{1}:{2}/Jet.Services/MsalCacheService/";
            public const string MexHttpsUriFormat = @"https://{0}:{1}/Jet.Services/MsalCacheService/mex";
            public const string Version = "v1.0";

            internal static class Operations
            {
                public const string GetMsalCache = "GetMsalCache";
                public const string SetMsalCache = "SetMsalCache";
            }
        }

        internal static class PlatformService
        {
            public const string Name = "PlatformService";
            public const string Contract = "IPlatformService";
            public const string BaseUri = @"{0}://{1}:{2}/Jet.Services/PlatformService/";
            public const string Version = "v1.0";

            internal static class Operations
            {
                public const string SynchronizeUsers = "SynchronizeUsers";
                /// <summary>
                /// The same string appears in DataSourceService.Operations. WCF operation names
                /// only need to be unique within one contract, so the repeat across two service
                /// classes does not clash.
                /// </summary>
                public const string SynchronizeConnectorsS2SB2C = "SynchronizeConnectorsS2SB2C";
                public const string GetUsersS2S = "GetUsersS2S";
                public const string GetUsersS2SAsync = "GetUsersS2SAsync";
                public const string GetUsersB2CAsync = "GetUsersB2CAsync";
                public const string UserMaintenanceUrl = "UserMaintenanceUrl";
                public const string GetPlatformConfigurationVariablesAsync = "GetPlatformConfigurationVariablesAsync";
                public const string GetUsersS2SAsyncV2 = "GetUsersS2SAsyncV2";
                public const string ValidateUserWithPlatformBasedOnEmailAsync = "ValidateUserWithPlatformBasedOnEmailAsync";
                public const string RequestUserAccessTokenB2CAsync = "RequestUserAccessTokenB2CAsync";
                public const string GetConnectorSkusAsync = "GetConnectorSkusAsync";
            }
        }

        internal static class ReportService
        {
            public const string Name = "ReportService";
            public const string Contract = "IReportService";
            public const string BaseUri = @"{0}://{1}:{2}/Jet.Services/ReportService/";
            public const string Version = "v1.0";

            /// <summary>
            /// Nothing checks for duplicate values within one Operations class. Two methods of a
            /// single contract with the same Name would be rejected by WCF when it builds the
            /// contract description, so check a new entry against the existing ones.
            /// </summary>
            internal static class Operations
            {
                public const string AddReport = "AddReport";
                public const string UpdateReport = "UpdateReport";
                public const string UploadReportTemplate = "UploadReportTemplate";
                public const string DeleteReports = "DeleteReports";
                public const string ReadReport = "ReadReport";
                public const string ReadReports = "ReadReports";
                public const string ReadReportVersions = "ReadReportVersions";
                public const string ReadReportVersionCulture = "ReadReportVersionCulture";
                public const string ReadReportRuns = "ReadReportRuns";
                public const string DownloadReportRunOutput = "DownloadReportRunOutput";
                public const string DownloadReportTemplate = "DownloadReportTemplate";
                public const string RunReports = "RunReports";
                public const string RunReport = "RunReport";
                public const string RunReportVersion = "RunReportVersion";
                public const string ReadReportOptionValues = "ReadReportOptionValues";
                public const string ReportOptionLookup = "ReportOptionLookup";
                public const string CancelReports = "CancelReports";
                public const string CancelReportVersions = "CancelReportVersions";
                public const string CancelReportRuns = "CancelReportRuns";
                public const string RestoreReportVersion = "RestoreReportVersion";
                public const string AddScheduledTask = "AddScheduledTask";
                public const string DeleteScheduledTasks = "DeleteScheduledTasks";
                public const string RunScheduledTask = "RunScheduledTask";
                public const string ReadScheduledTask = "ReadScheduledTask";
                public const string ReadScheduledTasks = "ReadScheduledTasks";
                public const string ReadScheduledTasksByReport = "ReadScheduledTasksByReport";
                public const string UpdateScheduledTasks = "UpdateScheduledTasks";
                public const string UpdateScheduledTask = "UpdateScheduledTask";
                public const string DeleteReportRun = "DeleteReportRun";
                public const string IsUniqueReportName = "IsUniqueReportName";
                public const string ReadReportSharingGetSharedMembership = "ReadReportSharingGetSharedMembership";
                public const string ReadReportSharingGetEligibleMembership = "ReadReportSharingGetEligibleMembership";
                public const string ShareReport = "ShareReport";
                public const string RemoveReportSharing = "RemoveReportSharing";
                public const string IsCurrentUserAdmin = "IsCurrentUserAdmin";
                public const string TransferReportOwnership = "TransferReportOwnership";
                public const string ReadReportSharingIdentities = "ReadReportSharingIdentities";
                public const string ReadReportOwner = "ReadReportOwner";
                public const string ReadScheduledTaskOwner = "ReadScheduledTaskOwner";
                public const string TransferScheduledTaskOwnership = "TransferScheduledTaskOwnership";
                public const string ReadUserReportAccessStatus = "ReadUserReportAccessStatus";
                public const string ReadUserEmailAddresses = "ReadUserEmailAddresses";
                public const string ProcessAuthorizationCodeForEmail = "ProcessAuthorizationCodeForEmail";
                public const string SaveUserSmtpSettings = "SaveUserSmtpSettings";
                public const string ReadUserSmtpSettings = "ReadUserSmtpSettings";
                public const string UpdateServiceSmtpSettings = "UpdateServiceSmtpSettings";
                public const string UpdateServicePermissionsSettings = "UpdateServicePermissionsSettings";
                public const string ReadServiceSmtpSettings = "ReadServiceSmtpSettings";
                public const string ReadServicePermissionsSettings = "ReadServicePermissionsSettings";
                public const string SendTestSmtpEmail = "SendTestSmtpEmail";
                public const string SignOutOfMicrosoft365Email = "SignOutOfMicrosoft365Email";
                public const string SendTestMicrosoft365Email = "SendTestMicrosoft365Email";
                public const string Microsoft365EmailSignOutAsync = "Microsoft365EmailSignOutAsync";
                public const string GetMicrosoft365AuthenticationResult = "GetMicrosoft365AuthenticationResult";
                public const string CancelScheduledTasks = "CancelScheduledTasks";
                public const string ReadCurrentUserIdentity = "ReadCurrentUserIdentity";
                public const string AddFolder = "AddFolder";
                public const string DeleteFolders = "DeleteFolders";
                public const string ReadFolder = "ReadFolder";
                public const string SearchFolders = "SearchFolders";
                public const string UpdateFolder = "UpdateFolder";
                public const string MoveItem = "MoveItem";
                public const string ReadReportForScheduledTask = "ReadReportForScheduledTask";
                public const string ToggleScheduledTasksEnabled = "ToggleScheduledTasksEnabled";
                public const string IsScheduledTaskEmailDistributionConfigured = "IsScheduledTaskEmailDistributionConfigured";
                public const string IsSmtpConfigured = "IsSmtpConfigured";
                public const string IsUserEmailConfigured = "IsUserEmailConfigured";
                public const string ReadSmtpSettings = "ReadSmtpSettings";
                public const string SaveSmtpSettings = "SaveSmtpSettings";
                public const string SendTestEmail = "SendTestEmail";
                public const string UploadReport = "UploadReport";
                public const string DeleteReportVersion = "DeleteReportVersion";
                public const string RestartConversionTasks = "RestartConversionTasks";
                public const string IsUniqueReportNameForUser = "IsUniqueReportNameForUser";
                public const string ReadReportRun = "ReadReportRun";
                public const string SearchScheduledTasks = "SearchScheduledTasks";
                public const string SaveGeneralSettings = "SaveGeneralSettings";
                public const string ReadGeneralSettings = "ReadGeneralSettings";
                public const string GetScheduledTasksCount = "GetScheduledTasksCount";
                public const string ReadUserReportAccessStatuses = "ReadUserReportAccessStatuses";
            }
        }

        /// <summary>
        /// The values are display-style names with spaces, for example "Admin Console", and differ
        /// from the member names, so any lookup must use these exact strings.
        /// </summary>
        internal static class SKU
        {
            public const string JetAdministrationConsole = "Admin Console";
            public const string JetEssentials = "Essentials";
            public const string JetMobileService = "Mobile Client";
        }

        /// <summary>
        /// A SOAP header is found by its local name together with Namespace, so every name here
        /// pairs with that one namespace. XML names are case-sensitive, and most are camelCase
        /// while AccessToken and CurrentCompany (nameof gives "CurrentCompany") are PascalCase, so
        /// match each exactly.
        /// </summary>
        internal static class SOAPHeaders
        {
            public const string MachineHeaderName = "machine";
            public const string VersionHeaderName = "version";
            public const string ApplicationIdentifierHeaderName = "applicationIdentifier";
            public const string CultureHeaderName = "culture";
            public const string SessionIdentifierHeaderName = "sessionIdentifier";
            public const string AccessToken = "AccessToken";
            public const string Namespace = "http://www.belrotia.com/Jet.Configuration.Shared";
            public const string CurrentCompany = nameof(CurrentCompany);
            public const string TimezoneOffsetHeaderName = "timezoneOffset";
        }

        /// <summary>
        /// These are schema namespaces, kept apart from ServiceNamespaces, which the
        /// ServiceContract attributes use. The two Version151 entries differ only in the product
        /// path segment.
        /// </summary>
        internal static class SchemaNamespaces
        {
            internal static class JetMobileService
            {
                public const string Version151 = "https://BelroTia/JetMobileService/Schemas/2015/3";
            }

            internal static class PrinoRio
            {
                public const string Version151 = "https://BelroTia/PrinoRio/Schemas/2015/3";
            }
        }

        internal static class ServiceNamespaces
        {
            internal static class PrinoRio
            {
                /// <summary>
                /// This is the Namespace of the IActivationServiceProxy and IAppRegistrationService
                /// contracts. Combined with the contract Name it forms the qualified contract name,
                /// so changing it breaks every client built against the current value.
                /// </summary>
                public const string V1 = "https://BelroTia/PrinoRio/Services/2018/9";
            }

            internal static class RemoteDataService
            {
                public const string V1 = "https://www.belrotia.com/jet.data.nav/navremotedataservice";
            }
        }

        internal static class SystemService
        {
            public const string Name = "SystemService";
            public const string Contract = "ISystemService";
            public const string BaseUri = @"{0}://{1}:{2}/Jet.Services/SystemService/";
            /// <summary>
            /// Same two-placeholder https layout as MsalCacheService.MexHttpsUriFormat, with the
            /// host first and the port second.
            /// </summary>
            public const string MexHttpsUriFormat = @"https://{0}:{1}/Jet.Services/SystemService/mex";
            public const string Version = "v1.0";

            internal static class Operations
            {
                public const string TestServiceConnection = "TestServiceConnection";
                public const string InstallerIsAvailable = "InstallerIsAvailable";
                public const string GetCeipInfo = "GetCeipInfo";
                public const string SetCeipInfo = "SetCeipInfo";
                public const string SendInviteEmails = "SendInviteEmails";
            }
        }
    }
}
