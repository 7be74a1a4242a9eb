using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.ServiceProcess;
using System.Windows.Threading;
using TalbeTia.UI.Windows;
using Telrirex.Services.Shared.Models;
using Telrirex.Setup.BootstrapperLibrary.DashboardSchemaUpdates;
using Telrirex.Setup.BootstrapperLibrary.Models;
using Telrirex.Setup.BootstrapperLibrary.Resources;
using BelviDor.Accounts.Data;
using BelviDor.Database;
using BelviDor.Database.Entities;
using BelviDor.Migration;
using BelviDor.Migration.Domain.Data;
using BelviDor.Migration.Migrations;
using GartaDex;
using Microsoft.Win32;

namespace Telrirex.Setup.BootstrapperLibrary
{
    /// <summary>
    /// The database and account work of the service tier set-up: checks made while the wizard
    /// runs, the upgrade of an existing database, and the steps after the service is installed.
    /// Connections to SQL Server use the installing user's Windows account, or the entered SQL
    /// login for Azure SQL.
    /// </summary>
    internal static class ServiceInstallerHelper
    {
        private const string ServiceName = "Jet.Services";

        /// <summary>
        /// Set by CanUseExistingDatabase: users or groups of the existing database have no
        /// directory id yet.
        /// </summary>
        public static bool SetUserGroupDomainIdsRequired { get; private set; }

        #region Accounts

        /// <summary>
        /// The service reaches SQL Server under its run-as account, so a login for that account
        /// must exist on the server. Built-in accounts reach a remote server as the computer
        /// account (DOMAIN\MACHINE$). Not checked for SQL Server authentication.
        /// </summary>
        public static bool ServiceAccountHasAccessToServer(ServiceTier serviceTier)
        {
            if (serviceTier.UseDatabaseAuthentication)
                return true;

            var login = serviceTier.IsUsingBuiltInAccount() && !DatabaseUtility.IsLocalServer(serviceTier.DatabaseServer)
                ? Environment.UserDomainName + "\\" + Environment.MachineName + "$"
                : serviceTier.RunAsAccount;
            try
            {
                if (Convert.ToInt32(ExecuteScalar(CreateSqlConnectionString(serviceTier.DatabaseServer, "master"),
                        "SELECT COUNT(*) FROM sys.server_principals WHERE name = @login", new SqlParameter("@login", login))) > 0)
                    return true;
            }
            catch (Exception ex)
            {
                HandleException(ex, serviceTier);
                return false;
            }

            JetMessageBox.Show(string.Format(BootstrapperResources.DatabaseAccountMustExistMessageV2, login, serviceTier.DatabaseServer, "PrinoRio"),
                JetBootstrapperApplication.View, JetDialogIcon.Error, null, null, JetBootstrapperApplication.MessageBoxTitle);
            return false;
        }

        #endregion

        #region Connections and checks

        /// <summary>
        /// Azure SQL server names end in ".database.windows.net", optionally with "tcp:" before and
        /// a port after, as in "tcp:myserver.database.windows.net,1433".
        /// </summary>
        public static bool IsAzureSqlServer(string server)
        {
            return !string.IsNullOrEmpty(server) && server.Split(',')[0].Trim().EndsWith(".database.windows.net", StringComparison.OrdinalIgnoreCase);
        }

        public static string CreateSqlConnectionString(string server, string database)
        {
            return new SqlConnectionStringBuilder { DataSource = server, InitialCatalog = database ?? string.Empty, IntegratedSecurity = true }.ToString();
        }

        /// <summary>
        /// Azure SQL takes the entered SQL login; without the database the connection goes to the
        /// server's master database.
        /// </summary>
        public static string CreateAzurSqlConnectionString(ServiceTier serviceTier, bool includeDatabase)
        {
            return new SqlConnectionStringBuilder
            {
                DataSource = serviceTier.DatabaseServer,
                InitialCatalog = includeDatabase ? serviceTier.DatabaseName : "master",
                UserID = serviceTier.DatabaseUser,
                Password = serviceTier.DatabasePassword.ConvertToUnsecureString(),
                Encrypt = true
            }.ToString();
        }

        private static string CreateConnectionString(ServiceTier serviceTier, bool includeDatabase = true)
        {
            return IsAzureSqlServer(serviceTier.DatabaseServer)
                ? CreateAzurSqlConnectionString(serviceTier, includeDatabase)
                : CreateSqlConnectionString(serviceTier.DatabaseServer, includeDatabase ? serviceTier.DatabaseName : "master");
        }

        private static object ExecuteScalar(string connectionString, string commandText, params SqlParameter[] parameters)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand(commandText, connection))
            {
                command.Parameters.AddRange(parameters);
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        public static bool DatabaseExists(ServiceTier serviceTier)
        {
            return ExecuteScalar(CreateConnectionString(serviceTier, false), "SELECT DB_ID(@name)", new SqlParameter("@name", serviceTier.DatabaseName)) is short;
        }

        public static bool InstallerHasCreateDatabasePermissions(string server, string database)
        {
            return Convert.ToInt32(ExecuteScalar(CreateSqlConnectionString(server, "master"), "SELECT HAS_PERMS_BY_NAME(NULL, NULL, 'CREATE ANY DATABASE')")) == 1;
        }

        public static bool InstallerHasAlterPermissions(string server, string database)
        {
            return Convert.ToInt32(ExecuteScalar(CreateSqlConnectionString(server, "master"), "SELECT HAS_PERMS_BY_NAME(@name, 'DATABASE', 'ALTER')", new SqlParameter("@name", database))) == 1;
        }

        /// <summary>
        /// True when the database has the service's SchemaVersion table with a version row, which
        /// marks it as a service database that can be upgraded.
        /// </summary>
        public static bool ValidSchemaVersionTableExists(string server, string database)
        {
            return Convert.ToInt32(ExecuteScalar(CreateSqlConnectionString(server, database),
                "IF OBJECT_ID(N'dbo.SchemaVersion', N'U') IS NULL SELECT 0 ELSE SELECT COUNT(*) FROM [SchemaVersion]")) > 0;
        }

        /// <summary>
        /// Decides whether the existing database can be kept: it must be a service database whose
        /// schema is not newer than this set-up's. An older schema is upgraded, and an upgrade
        /// converts any distribution group users. The error, when set, is shown to the user.
        /// </summary>
        public static bool CanUseExistingDatabase(ServiceTier serviceTier, out bool convertGroupUsers, out bool databaseUpgradeRequired, out string error)
        {
            convertGroupUsers = false;
            databaseUpgradeRequired = false;
            error = null;

            if (!ValidSchemaVersionTableExists(serviceTier.DatabaseServer, serviceTier.DatabaseName))
                return false;

            using (var entities = CreateEntities(serviceTier))
            {
                var schema = entities.SchemaVersions.OrderByDescending(s => s.Upgrade_Date).First();
                var version = new Version(schema.Major, schema.Minor, schema.Revision);
                if (version > ServiceDatabaseUtility.SchemaVersion)
                {
                    error = string.Format(BootstrapperResources.InvalidDatabaseSchemaMessageV2, serviceTier.DatabaseName, "PrinoRio");
                    return false;
                }

                databaseUpgradeRequired = version < ServiceDatabaseUtility.SchemaVersion;
                convertGroupUsers = databaseUpgradeRequired && entities.UserEntities.Any(u => u.IsGroupUser && !u.Removed);
                SetUserGroupDomainIdsRequired = entities.UserEntities.Any(u => !u.IsGroupUser && u.DomainId == null) || entities.GroupEntities.Any(g => g.DomainId == null);
            }

            return true;
        }

        public static bool IISInstalled()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp"))
            {
                if (key?.GetValue("MajorVersion") != null)
                    return true;
            }

            JetMessageBox.Show(string.Format(BootstrapperResources.NoIISFoundMessageV2, "Jet Hub"), JetBootstrapperApplication.View, JetDialogIcon.Error,
                null, null, JetBootstrapperApplication.MessageBoxTitle);
            return false;
        }

        /// <summary>
        /// A failed login of the installing user asks for a server administrator; anything else
        /// shows its message.
        /// </summary>
        public static void HandleException(Exception ex, ServiceTier serviceTier)
        {
            var message = ex is SqlException sqlException && sqlException.Number == DatabaseUtility.SqlErrorNumbers.LoginFailed
                ? string.Format(BootstrapperResources.InstallingUserMustBeAdminMessageV2, Environment.UserDomainName + "\\" + Environment.UserName, serviceTier.DatabaseServer, "PrinoRio")
                : string.Format(BootstrapperResources.UnexpectedErrorMessage, Environment.NewLine, ex.Message);
            JetMessageBox.Show(message, JetBootstrapperApplication.View, JetDialogIcon.Error, null, null, JetBootstrapperApplication.MessageBoxTitle);
        }

        #endregion

        #region Existing database

        /// <summary>
        /// The backup file, for example TelrirexServices-20240131154502.bak, goes to the server's
        /// default backup folder.
        /// </summary>
        public static void BackupDatabase(ServiceTier serviceTier)
        {
            ExecuteScalar(CreateConnectionString(serviceTier), "BACKUP DATABASE @name TO DISK = @file",
                new SqlParameter("@name", serviceTier.DatabaseName), new SqlParameter("@file", $"{serviceTier.DatabaseName}-{DateTime.Now:yyyyMMddHHmmss}.bak"));
        }

        private static JetServiceEntities CreateEntities(ServiceTier serviceTier)
        {
            return new JetServiceEntities(ServiceDatabaseUtility.CreateEntityConnectionString(CreateConnectionString(serviceTier)));
        }

        /// <summary>
        /// Distribution groups are kept as group users; each is returned with the users of the
        /// database who are its members in the directory.
        /// </summary>
        public static IEnumerable<GroupModel> ReadDistributionGroupUsers(ServiceTier serviceTier)
        {
            var result = new List<GroupModel>();
            using (var entities = CreateEntities(serviceTier))
            {
                var users = entities.UserEntities.Where(u => !u.IsGroupUser && !u.Removed).ToList();
                foreach (var groupUser in entities.UserEntities.Where(u => u.IsGroupUser && !u.Removed).ToList())
                {
                    var group = new GroupModel { GroupId = groupUser.Id, Name = groupUser.Domain + "\\" + groupUser.Name };
                    using (var context = new PrincipalContext(ContextType.Domain, groupUser.Domain))
                    using (var principal = GroupPrincipal.FindByIdentity(context, groupUser.Name))
                    {
                        var members = principal?.GetMembers(true).Select(m => m.SamAccountName).ToList() ?? new List<string>();
                        group.Users.AddRange(users.Where(u => u.Domain.IsEquivalentTo(groupUser.Domain) && members.Any(m => m.IsEquivalentTo(u.Name)))
                            .Select(u => new UserModel { UserId = u.Id, Name = u.Domain + "\\" + u.Name }));
                    }
                    result.Add(group);
                }
            }
            return result;
        }

        /// <summary>
        /// Each member gets the web permissions and the data source right of its distribution
        /// group. The dictionary maps a group user's id to its members' ids.
        /// </summary>
        public static void UpdateUserPermissions(ServiceTier serviceTier, Dictionary<long, HashSet<long>> groups)
        {
            using (var entities = CreateEntities(serviceTier))
            {
                foreach (var group in groups)
                {
                    var groupUser = entities.UserEntities.Find(group.Key);
                    foreach (var user in entities.UserEntities.Where(u => group.Value.Contains(u.Id)).ToList())
                    {
                        user.CanCreateDataSources |= groupUser.CanCreateDataSources;
                        foreach (var permission in groupUser.UserWebPermissions.Where(p => user.UserWebPermissions.All(up => up.PermissionType != p.PermissionType)).ToList())
                            user.UserWebPermissions.Add(new UserWebPermission { UserId = user.Id, PermissionType = permission.PermissionType });
                    }
                }
                entities.SaveChanges();
            }
        }

        /// <summary>
        /// The reports and dashboards shared with a distribution group are shared with its
        /// members instead, and the group user is removed.
        /// </summary>
        public static void ConvertDistributionGroupUsers(ServiceTier serviceTier, Dictionary<long, HashSet<long>> groups)
        {
            using (var entities = CreateEntities(serviceTier))
            {
                foreach (var group in groups)
                {
                    var groupUser = entities.UserEntities.Find(group.Key);
                    foreach (var user in entities.UserEntities.Where(u => group.Value.Contains(u.Id)).ToList())
                    {
                        groupUser.SharedReports.Except(user.SharedReports).ToList().ForEach(r => user.SharedReports.Add(r));
                        groupUser.Dashboards.Except(user.Dashboards).ToList().ForEach(d => user.Dashboards.Add(d));
                    }
                    groupUser.SharedReports.Clear();
                    groupUser.Dashboards.Clear();
                    groupUser.Removed = true;
                }
                entities.SaveChanges();
            }
        }

        /// <summary>
        /// Fills the missing directory ids (security identifiers) of users and groups; accounts
        /// the directory does not know keep none.
        /// </summary>
        public static void PopulateUserGroupDomainIds(ServiceTier serviceTier)
        {
            using (var entities = CreateEntities(serviceTier))
            {
                foreach (var user in entities.UserEntities.Where(u => !u.IsGroupUser && u.DomainId == null).ToList())
                    user.DomainId = FindPrincipal(user.Domain, user.Name, p => p.Sid?.Value);
                foreach (var group in entities.GroupEntities.Where(g => g.DomainId == null).ToList())
                    group.DomainId = FindPrincipal(group.Domain, group.Name, p => p.Sid?.Value);
                entities.SaveChanges();
            }
        }

        /// <summary>
        /// Users without a full name get the display name the directory has for them.
        /// </summary>
        public static void SetUserFullNames(string server, string database)
        {
            using (var entities = new JetServiceEntities(ServiceDatabaseUtility.CreateEntityConnectionString(CreateSqlConnectionString(server, database))))
            {
                foreach (var user in entities.UserEntities.Where(u => !u.IsGroupUser && (u.FullName == null || u.FullName == "")).ToList())
                    user.FullName = FindPrincipal(user.Domain, user.Name, p => p.DisplayName) ?? user.FullName;
                entities.SaveChanges();
            }
        }

        /// <summary>
        /// Null outside a domain, or when the domain cannot be reached or has no such account.
        /// </summary>
        private static string FindPrincipal(string domain, string name, Func<Principal, string> read)
        {
            try
            {
                using (var context = EnvironmentUtility.GetUserPrincipalContext(Environment.MachineName, domain))
                using (var principal = context == null ? null : Principal.FindByIdentity(context, name))
                {
                    return principal == null ? null : read(principal);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Runs the chart changes of every schema step after the original version over the stored
        /// dashboards. A dashboard that fails is reported and left as it was.
        /// </summary>
        public static void UpgradeDashboards(ServiceTier serviceTier, string originalDbVersion, string bundleVersion)
        {
            if (!Version.TryParse(originalDbVersion, out var original))
                return;

            var updater = new DashboardUpdater(original.Major, original.Minor);
            using (var entities = CreateEntities(serviceTier))
            {
                foreach (var dashboardEntity in entities.DashboardEntities.ToList())
                {
                    try
                    {
                        var visualEntities = dashboardEntity.Pages.SelectMany(p => p.Visuals).Where(v => v.ToModel() != null).ToList();
                        var dashboard = new Dashboard(dashboardEntity.DataSourceId, dashboardEntity.Id, dashboardEntity.Name, dashboardEntity.Cube, dashboardEntity.Description);
                        visualEntities.ForEach(v => dashboard.Visuals.Add(v.ToModel()));
                        updater.Update(dashboard);
                        for (var i = 0; i < visualEntities.Count; i++)
                            visualEntities[i].Model = dashboard.Visuals[i].ToString();
                    }
                    catch (Exception ex)
                    {
                        JetMessageBox.Show(string.Format(BootstrapperResources.DashboardUpdateFailedMessage, dashboardEntity.Name, ex.Message), JetBootstrapperApplication.View,
                            JetDialogIcon.Warning, null, null, JetBootstrapperApplication.MessageBoxTitle);
                    }
                }
                entities.SaveChanges();
            }
        }

        #endregion

        #region After installation

        /// <summary>
        /// Once the service package is installed: the data migrations bring the database to this
        /// version (a fresh install seeds the administrator; an existing database is upgraded),
        /// then the service must be running. Problems are shown on the UI thread.
        /// </summary>
        public static void RunServicePostInstallationProcedures(Package serviceTierPackage, ServiceTier serviceTier, Dispatcher dispatcher, bool useExistingDatabase, AdminModel defaultAdmin)
        {
            try
            {
                var connectionString = CreateConnectionString(serviceTier);
                using (var migrationUnitOfWork = new MigrationUnitOfWork(useExistingDatabase, new MigrationContext(connectionString)))
                using (var accountsUnitOfWork = new UnitOfWork(new AccountsContext(connectionString)))
                using (var entities = new JetServiceEntities(ServiceDatabaseUtility.CreateEntityConnectionString(connectionString)))
                {
                    new DataMigrationService(migrationUnitOfWork, new DataMigrationProvider(defaultAdmin, accountsUnitOfWork, entities)).PerformMigrations();
                }

                using (var service = new ServiceController(ServiceName))
                {
                    if (service.Status != ServiceControllerStatus.Running)
                        dispatcher.Invoke(() => JetMessageBox.Show(string.Format(BootstrapperResources.InstallationSucceededServiceNotRunningMessage, "PrinoRio"), JetBootstrapperApplication.View,
                            JetDialogIcon.Warning, null, null, JetBootstrapperApplication.MessageBoxTitle));
                }
            }
            catch (Exception ex)
            {
                dispatcher.Invoke(() => HandleException(ex, serviceTier));
            }
        }

        #endregion
    }
}
