/*
 * Gives typed, static access to per-user values kept in the ASP.NET session of the current
 * request: identity and tokens, licence flags, display options, cloud storage tokens and pending
 * report selections for the scheduler. Each setter writes straight into
 * HttpContext.Current.Session under a fixed string key. Each getter reads the value back through
 * GetSessionValue, which turns a missing entry into the type's default. No other storage is used,
 * so every member needs an active request with session state. Abandon ends the whole session
 * rather than clearing single keys.
 */
using System;
using System.Collections.Generic;
using System.Web;
using PririNor.Web.Areas.Accounts.Models;
using PririNor.Web.Areas.Reports.Models;
using Telrirex.Services.Shared.Models;

namespace PririNor.Web.Helpers
{
    /// <summary>
    /// The class holds no state of its own; all data lives in the session, so values belong to one
    /// user session while the members are shared by all requests.
    /// </summary>
    public static class SessionWrapper
    {
        /// <summary>
        /// A read-only property rather than a const like the two captions below, so callers read
        /// its value at run time instead of having it compiled into their own code.
        /// </summary>
        public static string TelrirexGlobalCaption { get { return "Telrirex Global"; } }

        /// <summary>
        /// This key is public, unlike the others, so code outside this class can reach the logging
        /// flag's session entry by name; renaming it moves where the flag is stored.
        /// </summary>
        public const string IsLoggingEnabledKey = "IsLoggingEnabled";
        public const string TelrirexHubCaption = "Telrirex Hub";
        public const string Dynamics365BusinessCentralCaption = "Dynamics 365 Business Central";

        /// <summary>
        /// Each key names one session entry. Two properties sharing a key would overwrite each
        /// other, and changing a key string leaves values stored under the old name unreachable.
        /// </summary>
        private const string ClientTimeZoneOffsetKey = "ClientTimeZoneOffset";
        private const string CreateTaskFromReportsKey = "CreateTaskFromReports";
        private const string CustomInstallerExistsKey = "CustomInstallerExists";
        private const string DomainKey = "Domain";
        private const string IdentityProviderKey = "IdentityProvider";
        private const string IdentityTokenKey = "IdentityToken";
        private const string IsBudgetingLicensedKey = "IsBudgetingLicensed";
        private const string IsEnterpriseLicensedKey = "IsEnterpriseLicensed";
        private const string IsShowAllReportsKey = "IsShowAllReports";
        private const string IsShowAllTasksKey = "IsShowAllTasks";
        private const string LicenseTypeKey = "LicenseType";
        private const string LocalizationCultureKey = "LocalizationCulture";
        private const string OneDriveAccessTokenKey = "OneDriveAccessToken";
        private const string OneDriveForBusinessAccessTokenKey = "OneDriveForBusinessAccessToken";
        private const string OneDriveForBusinessTokenExpirationKey = "OneDriveForBusinessTokenExpiration";
        private const string OneDriveTokenExpirationKey = "OneDriveTokenExpiration";
        private const string PendingScheduledTaskReportsKey = "PendingScheduledTaskReports";
        private const string PendingScheduledTaskReportOptionsKey = "PendingScheduledTaskReportOptions";
        private const string ReportsViewModeKey = "ReportsViewMode";
        private const string SchedulerBackButtonDisplayTextKey = "SchedulerBackButtonDisplayText";
        private const string SchedulerBackButtonUrlActionKey = "SchedulerBackButtonUrlAction";
        private const string UserNameKey = "UserName";
        private const string UserStatusKey = "UserStatus";
        private const string CurrentUserKey = "CurrentUser";
        private const string IsBudgetingEnabledKey = "IsBudgetingEnabled";
        private const string RefreshTokenKey = "RefreshToken";
        private const string IsNavLicensedKey = "IsNavLicensed";
        private const string IsGpLicensedKey = "IsGpLicensed";
        private const string IsBusinessCentralLicensedKey = "IsBusinessCentralLicensed";

        public static string UserName
        {
            get
            {
                // A user name that was never stored reads back as null.
                return GetSessionValue<string>(UserNameKey);
            }
            set
            {
                // Assigning null stores a null entry, which the getter treats the same as a
                // missing one.
                HttpContext.Current.Session[UserNameKey] = value;
            }
        }

        public static string Domain
        {
            get
            {
                return GetSessionValue<string>(DomainKey);
            }
            set
            {
                HttpContext.Current.Session[DomainKey] = value;
            }
        }

        public static int? ClientTimezoneOffset
        {
            get
            {
                // Nullable so that an unset offset reads as null rather than 0; a stored int
                // unboxes to int? without trouble.
                return GetSessionValue<int?>(ClientTimeZoneOffsetKey);
            }
            set
            {
                HttpContext.Current.Session[ClientTimeZoneOffsetKey] = value;
            }
        }

        public static string SchedulerBackButtonDisplayText
        {
            get
            {
                return GetSessionValue<string>(SchedulerBackButtonDisplayTextKey);
            }
            set
            {
                HttpContext.Current.Session[SchedulerBackButtonDisplayTextKey] = value;
            }
        }

        public static string SchedulerBackButtonUrlAction
        {
            get
            {
                return GetSessionValue<string>(SchedulerBackButtonUrlActionKey);
            }
            set
            {
                HttpContext.Current.Session[SchedulerBackButtonUrlActionKey] = value;
            }
        }

        public static bool IsShowAllReports
        {
            get
            {
                // Flags read false until set, so a new session starts with both show-all options
                // off.
                return GetSessionValue<bool>(IsShowAllReportsKey);
            }
            set
            {
                HttpContext.Current.Session[IsShowAllReportsKey] = value;
            }
        }

        public static bool IsShowAllTasks
        {
            get
            {
                return GetSessionValue<bool>(IsShowAllTasksKey);
            }
            set
            {
                HttpContext.Current.Session[IsShowAllTasksKey] = value;
            }
        }

        public static bool CustomInstallerExists
        {
            get
            {
                // Reads false until something stores a value under this key in the current
                // session.
                return GetSessionValue<bool>(CustomInstallerExistsKey);
            }
            set
            {
                HttpContext.Current.Session[CustomInstallerExistsKey] = value;
            }
        }

        public static string LicenseType
        {
            get
            {
                return GetSessionValue<string>(LicenseTypeKey);
            }
            set
            {
                HttpContext.Current.Session[LicenseTypeKey] = value;
            }
        }

        public static string UserStatus
        {
            get
            {
                return GetSessionValue<string>(UserStatusKey);
            }
            set
            {
                HttpContext.Current.Session[UserStatusKey] = value;
            }
        }

        public static bool IsLoggingEnabled
        {
            get
            {
                // Uses the public key declared above, so direct session access elsewhere and this
                // property see the same entry.
                return GetSessionValue<bool>(IsLoggingEnabledKey);
            }
            set
            {
                HttpContext.Current.Session[IsLoggingEnabledKey] = value;
            }
        }

        public static string LocalizationCulture
        {
            get
            {
                return GetSessionValue<string>(LocalizationCultureKey);
            }
            set
            {
                HttpContext.Current.Session[LocalizationCultureKey] = value;
            }
        }

        public static bool IsEnterpriseLicensed
        {
            get
            {
                return GetSessionValue<bool>(IsEnterpriseLicensedKey);
            }
            set
            {
                HttpContext.Current.Session[IsEnterpriseLicensedKey] = value;
            }
        }

        public static List<ReportViewModel> PendingScheduledTaskReports
        {
            get
            {
                // Null rather than an empty list when nothing is pending, so callers must check
                // before iterating. The getter returns the stored list object itself, so editing
                // it changes what later reads in the same request see.
                return GetSessionValue<List<ReportViewModel>>(PendingScheduledTaskReportsKey);
            }
            set
            {
                HttpContext.Current.Session[PendingScheduledTaskReportsKey] = value;
            }
        }

        public static List<ReportOption> PendingScheduledTaskReportOptions
        {
            get
            {
                // The same null-when-unset rule applies as for the pending reports.
                return GetSessionValue<List<ReportOption>>(PendingScheduledTaskReportOptionsKey);
            }
            set
            {
                HttpContext.Current.Session[PendingScheduledTaskReportOptionsKey] = value;
            }
        }

        public static bool CreateTaskFromReports
        {
            get
            {
                return GetSessionValue<bool>(CreateTaskFromReportsKey);
            }
            set
            {
                HttpContext.Current.Session[CreateTaskFromReportsKey] = value;
            }
        }

        public static string OneDriveAccessToken
        {
            get
            {
                // Tokens are kept as plain strings and read back unchanged, or as null when
                // absent.
                return GetSessionValue<string>(OneDriveAccessTokenKey);
            }
            set
            {
                HttpContext.Current.Session[OneDriveAccessTokenKey] = value;
            }
        }

        public static DateTime OneDriveTokenExpiration
        {
            get
            {
                // An expiry that was never set reads as DateTime.MinValue, which is earlier than
                // any real time.
                return GetSessionValue<DateTime>(OneDriveTokenExpirationKey);
            }
            set
            {
                HttpContext.Current.Session[OneDriveTokenExpirationKey] = value;
            }
        }

        public static string OneDriveForBusinessAccessToken
        {
            get
            {
                return GetSessionValue<string>(OneDriveForBusinessAccessTokenKey);
            }
            set
            {
                HttpContext.Current.Session[OneDriveForBusinessAccessTokenKey] = value;
            }
        }

        public static DateTime OneDriveForBusinessTokenExpiration
        {
            get
            {
                // Same default as the other expiry: DateTime.MinValue until a value is stored.
                return GetSessionValue<DateTime>(OneDriveForBusinessTokenExpirationKey);
            }
            set
            {
                HttpContext.Current.Session[OneDriveForBusinessTokenExpirationKey] = value;
            }
        }

        public static IdentityViewModel CurrentUser
        {
            get
            {
                // Null until an identity model is stored. A value of another type under this key
                // makes the cast in GetSessionValue throw.
                return GetSessionValue<IdentityViewModel>(CurrentUserKey);
            }
            set
            {
                HttpContext.Current.Session[CurrentUserKey] = value;
            }
        }

        public static bool IsBudgetingLicensed
        {
            get
            {
                return GetSessionValue<bool>(IsBudgetingLicensedKey);
            }
            set
            {
                HttpContext.Current.Session[IsBudgetingLicensedKey] = value;
            }
        }

        public static string RefreshToken
        {
            get
            {
                // Like the other token strings, this reads null until the sign-in flow stores it.
                return GetSessionValue<string>(RefreshTokenKey);
            }
            set
            {
                HttpContext.Current.Session[RefreshTokenKey] = value;
            }
        }

        public static string IdentityToken
        {
            get
            {
                return GetSessionValue<string>(IdentityTokenKey);
            }
            set
            {
                HttpContext.Current.Session[IdentityTokenKey] = value;
            }
        }

        public static string IdentityProvider
        {
            get
            {
                return GetSessionValue<string>(IdentityProviderKey);
            }
            set
            {
                HttpContext.Current.Session[IdentityProviderKey] = value;
            }
        }

        public static bool IsNavLicensed
        {
            get
            {
                // Licence flags read false until set, so a session with no licence data reports
                // every product as not licensed.
                return GetSessionValue<bool>(IsNavLicensedKey);
            }
            set
            {
                HttpContext.Current.Session[IsNavLicensedKey] = value;
            }
        }

        public static bool IsGpLicensed
        {
            get
            {
                return GetSessionValue<bool>(IsGpLicensedKey);
            }
            set
            {
                HttpContext.Current.Session[IsGpLicensedKey] = value;
            }
        }

        public static bool IsBusinessCentralLicensed
        {
            get
            {
                return GetSessionValue<bool>(IsBusinessCentralLicensedKey);
            }
            set
            {
                HttpContext.Current.Session[IsBusinessCentralLicensedKey] = value;
            }
        }

        public static void Abandon()
        {
            // Session.Abandon takes effect when the request ends. Values stay readable for the
            // rest of this request, and the next request starts with an empty session where every
            // property reads its default.
            HttpContext.Current.Session.Abandon();
        }

        /// <summary>
        /// Shared reader for every getter: it returns default(T) for a missing or null entry and
        /// otherwise casts the stored object to T.
        /// </summary>
        private static T GetSessionValue<T>(string key)
        {
            // HttpContext.Current is null outside a request, and Session is null where session
            // state is off; either case makes this line throw NullReferenceException.
            var value = HttpContext.Current.Session[key];

            // For example, an unset bool reads false, an unset int? reads null, and an unset
            // DateTime reads DateTime.MinValue.
            if (value == null)
                return default(T);

            // This is a direct cast, not a conversion: a boxed int read as bool, or a boxed long
            // read as int?, throws InvalidCastException instead of being converted.
            return (T)value;
        }
    }
}
