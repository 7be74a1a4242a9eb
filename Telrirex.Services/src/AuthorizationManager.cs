/*
 * Decides whether the caller may use the service and what they may reach: data sources, reports
 * and dashboards. The constructor rejects unauthenticated principals and resolves the current user
 * by UUID. Every later check uses that user's Id and the principal's membership in groups
 * identified by name and domain. Access is granted by a direct user link or by membership in any
 * linked group. Settings requests go through ToSettings. For the Internal target it decrypts each
 * source's settings and fills in the user's stored credentials when impersonation is needed. It
 * then checks those credentials with a Windows logon before returning the settings re-encrypted.
 */
using System;
using GartaDex;
using BelviDor.Database.Entities;
using System.Linq;
using GartaDex.Identity;
using System.ServiceModel;
using Telrirex.Services.Shared;
using Telrirex.Data.Shared;
using Telrirex.Services.Shared.Models;
using System.Collections.Generic;
using GartaDex.Resources;

namespace Telrirex.Services
{
    /// <summary>
    /// Holds the principal, the entity context and the resolved user as get-only properties, so
    /// every member works against the same three values for the life of the instance.
    /// </summary>
    internal class AuthorizationManager
    {
        /// <summary>
        /// Chooses how ToSettings builds results: Internal produces impersonation-ready settings
        /// marked as running in the service tier, while External returns ToModel's settings
        /// unchanged.
        /// </summary>
        public enum DataSourceTarget
        {
            Internal,
            External
        }

        private const string CurrentUserParameterFormatString = "Current user:  {0}\\{1}";

        public UserEntity CurrentUser { get; }
        private JetPrincipal JetPrincipal { get; }
        private JetServiceEntities Entities { get; }

        /// <summary>
        /// Order matters: both properties are assigned before GetAuthorizedUser, which reads them.
        /// An unauthenticated principal raises ExpiredLoginFault and an unknown UUID raises
        /// UnauthorizedUserFault, so a constructed instance always has a non-null CurrentUser.
        /// </summary>
        public AuthorizationManager(JetPrincipal jetPrincipal, JetServiceEntities entities)
        {
            ServiceLogger.LogEnterMethod(nameof(AuthorizationManager), nameof(AuthorizationManager));

            if (jetPrincipal == null)
            {
                throw new ArgumentNullException(nameof(jetPrincipal));
            }
            if (entities == null)
            {
                throw new ArgumentNullException(nameof(entities));
            }
            if (!jetPrincipal.Identity.IsAuthenticated)
            {
                throw new FaultException<ExpiredLoginFault>(new ExpiredLoginFault());
            }

            JetPrincipal = jetPrincipal;
            Entities = entities;
            CurrentUser = GetAuthorizedUser();

            ServiceLogger.AddLogEntry(nameof(AuthorizationManager), nameof(AuthorizationManager), CurrentUserParameterFormatString,
                CurrentUser.Domain, CurrentUser.Name);
        }

        /// <summary>
        /// Relies only on the principal's IsAdmin flag; the log entry is written only after the
        /// check passes.
        /// </summary>
        public void AuthorizeAdmin()
        {
            ServiceLogger.LogEnterMethod(nameof(AuthorizationManager), nameof(AuthorizeAdmin));

            if (!JetPrincipal.IsAdmin)
            {
                throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
            }

            ServiceLogger.AddLogEntry(nameof(AuthorizationManager), nameof(AuthorizeAdmin), CurrentUserParameterFormatString,
                CurrentUser.Domain, CurrentUser.Name);
        }

        /// <summary>
        /// A direct user link is tested first by Id; otherwise any linked group the principal
        /// belongs to grants access, and a source with no links yields false.
        /// </summary>
        public bool UserHasAccess(DataSource dataSource)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException(nameof(dataSource));
            }

            if (dataSource.Users.Any(u => u.Id == CurrentUser.Id))
            {
                return true;
            }

            return dataSource.Groups.Any(g => JetPrincipal.IsInGroup(g.Name, g.Domain));
        }

        public DataSource GetDataSource(long dataSourceId)
        {
            // Existence is checked before access, so an unknown Id gives DataSourceNotFoundFault
            // while an existing but unlinked source gives InadequatePrivilegesFault.
            var dataSource = Entities.DataSources.Where(ds => ds.Id.Equals(dataSourceId)).FirstOrDefault();
            if (dataSource == null)
            {
                throw new FaultException<DataSourceNotFoundFault>(new DataSourceNotFoundFault(dataSourceId));
            }
            if (!UserHasAccess(dataSource))
            {
                throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
            }

            return dataSource;
        }

        /// <summary>
        /// With a null match every accessible source counts, so the result is true when the user
        /// can reach at least one.
        /// </summary>
        public bool AnyDataSources(Func<DataSource, bool> match = null)
        {
            if (match == null)
            {
                match = (dataSource) => true;
            }

            return GetDataSources().Any(match);
        }

        public DataSourceSettings GetDataSourceSettings(DataSourceTarget target, long dataSourceId, string machine)
        {
            var dataSource = GetDataSource(dataSourceId);
            // Wraps the single source in an array so it follows the same ToSettings path, then
            // takes the first result.
            return ToSettings(target, CurrentUser, new DataSource[] { dataSource }, machine)[0];
        }

        public DataSourceSettings[] GetDataSourceSettings(DataSourceTarget target, string machine = null)
        {
            var dataSources = GetDataSources();
            return ToSettings(target, CurrentUser, dataSources, machine);
        }

        /// <summary>
        /// A user-level flag wins outright; otherwise the flagged groups are loaded with ToList so
        /// the principal's membership test runs in memory.
        /// </summary>
        public bool CanCreateDataSources()
        {
            if (!CurrentUser.CanCreateDataSources)
            {
                return Entities.GroupEntities.Where(g => g.CanCreateDataSources).ToList()
                    .Any(g => JetPrincipal.IsInGroup(g.Name, g.Domain));
            }

            return true;
        }

        public bool UserHasAccess(ReportEntity report)
        {
            if (report == null)
            {
                throw new ArgumentNullException(nameof(report));
            }

            // Global sharing or ownership short-circuits; a report with no owner falls through to
            // its sharing lists.
            if (report.IsSharedGlobally || (report.Owner != null && report.Owner.Id.Equals(CurrentUser.Id)))
            {
                return true;
            }

            // The private overload treats a null user list as no users.
            return UserHasAccess(report.SharedUsers, report.SharedGroups);
        }
        
        public IEnumerable<DashboardEntity> GetUserDashboards(IEnumerable<DashboardEntity> dashboards)
        {
            if (dashboards == null)
            {
                throw new ArgumentNullException(nameof(dashboards));
            }

            // ToList materialises the input before filtering so IsInGroup runs in memory; the
            // Where itself is deferred until the caller enumerates.
            return dashboards.ToList().Where(db => db.Users.Any(u => u.Id == CurrentUser.Id)
                || db.Groups.Any(g => JetPrincipal.IsInGroup(g.Name, g.Domain)));
        }

        public IEnumerable<DashboardEntity> GetUserDataSourceDashboards(IEnumerable<DashboardEntity> dashboards)
        {
            if (dashboards == null)
            {
                throw new ArgumentNullException(nameof(dashboards));
            }

            // Access follows the dashboard's data source only, so a dashboard with no data source,
            // or with null user or group collections, compares unequal to true and is excluded.
            return dashboards.ToList().Where(db =>
                db.DataSource?.Users?.Any(u => u.Id == CurrentUser.Id) == true ||
                db.DataSource?.Groups?.Any(g => JetPrincipal.IsInGroup(g.Name, g.Domain)) == true);
        }

        /// <summary>
        /// Starts from the user's own identity; group-derived rights are added only when the user
        /// is a group user.
        /// </summary>
        public Identity ToIdentity()
        {
            var identity = CurrentUser.ToIdentity();
            var allGroups = Entities.GroupEntities.ToList();
            var groups = allGroups.Where(g => JetPrincipal.IsInGroup(g.Name, g.Domain)).ToList();

            if (CurrentUser.IsGroupUser)
            {
                // Permissions from all matching groups are merged with Distinct, so one granted by
                // two groups is added once.
                var permissions = groups.SelectMany(g => g.GroupWebPermissions.Select(p => (PermissionType)p.PermissionType)).Distinct().ToList();
                identity.WebPermissions.AddRange(permissions);

                // These flags are only ever raised here, never cleared, so the user's own settings
                // are kept.
                if (groups.Any(g => g.Type == (int)GroupType.Developers))
                {
                    identity.SecurityLevel = SecurityLevel.Developer;
                }

                if (groups.Any(g => g.CanCreateDataSources))
                {
                    identity.CanCreateDataSources = true;
                }
            }

            return identity;
        }

        public bool IsInGroup(GroupEntity group)
        {
            if (group == null)
            {
                throw new ArgumentNullException(nameof(group));
            }

            return JetPrincipal.IsInGroup(group.Name, group.Domain);
        }

        /// <summary>
        /// The logon token is needed only to prove the credentials; it is disposed in finally
        /// whether or not logon succeeded.
        /// </summary>
        public void ValidateAdCredentials(string user, string domain, string password)
        {
            SafeTokenHandle safeTokenHandle = null;

            try
            {
                var returnValue = WinApi.LogonUser(user, domain, password, 8, 3, out safeTokenHandle);
                if (!returnValue)
                {
                    throw new FaultException<InvalidCredentialsFault>(new InvalidCredentialsFault());
                }
            }
            finally
            {
                safeTokenHandle?.Dispose();
            }
        }

        /// <summary>
        /// The constructor performs all checks and the instance is discarded, so the call either
        /// returns or throws.
        /// </summary>
        public static void AuthorizeUser(JetPrincipal jetPrincipal, JetServiceEntities entities)
        {
            new AuthorizationManager(jetPrincipal, entities);
        }

        public static void AuthorizeAdmin(JetPrincipal jetPrincipal, JetServiceEntities entities)
        {
            new AuthorizationManager(jetPrincipal, entities).AuthorizeAdmin();
        }

        private IEnumerable<DataSource> GetDataSources()
        {
            var dataSources = Entities.DataSources.ToList();
            // Group-granted sources are joined with the user's directly linked ones; Union drops
            // items equal under DataSource's equality.
            return dataSources.Where(d => d.Groups.Any(g => JetPrincipal.IsInGroup(g.Name, g.Domain))).Union(CurrentUser.DataSources);
        }

        private UserEntity GetAuthorizedUser()
        {
            var user = Entities.UserEntities.FirstOrDefault(u => u.Uuid == JetPrincipal.UserUuid);
            if (user == null)
            {
                throw new FaultException<UnauthorizedUserFault>(new UnauthorizedUserFault());
            }

            return user;
        }

        private bool UserHasAccess(IEnumerable<UserEntity> users, IEnumerable<GroupEntity> groups)
        {
            return (users != null && users.Any(u => u.Id == CurrentUser.Id))
                || groups.Any(g => JetPrincipal.IsInGroup(g.Name, g.Domain));
        }

        /// <summary>
        /// Sources whose ToModel returns null are skipped, so the array can be shorter than the
        /// input.
        /// </summary>
        private DataSourceSettings[] ToSettings(DataSourceTarget target, UserEntity user, IEnumerable<DataSource> dataSources, string machine)
        {
            DataSourceInfo dataSourceForValidation = null;
            List<DataSourceSettings> dataSourceSettings = new List<DataSourceSettings>();

            foreach (var dataSource in dataSources)
            {
                var settings = dataSource.ToModel(user, machine);
                if (settings != null)
                {
                    if (target == DataSourceTarget.Internal)
                    {
                        var dataSourceInfo = DataSourceInfo.Create(settings.Decrypt());
                        dataSourceInfo.IsRunningInServiceTier = true;
                        if (dataSourceInfo.ShouldImpersonate)
                        {
                            // Impersonation requires the user's stored secret; a missing one fails
                            // the whole call, not just this source.
                            if (string.IsNullOrEmpty(user.Secret))
                            {
                                throw new FaultException<UserCredentialsNotFoundFault>(new UserCredentialsNotFoundFault());
                            }
                            dataSourceInfo.ImpersonationUsername = user.Name;
                            dataSourceInfo.ImpersonationDomain = user.Domain;
                            dataSourceInfo.ImpersonationPassword = UserCredentialUtility.DecryptPassword(user.Secret, user.Salt);

                            // Each impersonating source overwrites this, so only the last one is
                            // remembered.
                            dataSourceForValidation = dataSourceInfo;
                        }

                        dataSourceSettings.Add(dataSourceInfo.ToSettings(false).Encrypt());
                    }
                    else
                    {
                        dataSourceSettings.Add(settings);
                    }
                }
            }

            // Credentials are checked once, after all settings are built; a failed logon throws
            // InvalidCredentialsFault and none of the settings are returned.
            if (dataSourceForValidation != null)
            {
                ValidateAdCredentials(dataSourceForValidation.ImpersonationUsername, dataSourceForValidation.ImpersonationDomain,
                    dataSourceForValidation.ImpersonationPassword);
            }

            return dataSourceSettings.ToArray();
        }
    }
}
