/*
 * Creates and removes SQL Server database roles by running SQL scripts that are stored as byte
 * arrays in the Roles resource set. The public install methods wrap one connection per database
 * and send each requested role through InstallRole. InstallRole checks whether the role exists,
 * may drop and re-create it while keeping its members, runs the script, and records the database
 * name and role in a static map that all instances share. DeleteAddedRoles later reads that map to
 * drop the roles that were installed or re-created, so it has to run before a new instance is
 * constructed, because construction clears the map. Results are collected as nested LogItem lists,
 * one group per database.
 */
using Telrirex.GpUpdater.Resources;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Telrirex.GpUpdater
{
    internal class GpRoleUpdater
    {
        #region Private Statics

        private const string JetAllUsersRole = "JetAllUsers";
        private const string JetEssentialsGlUsersRole = "JetEssentialsGLUsers";
        private const string GpPowerUserRole = "rpt_power user";
        /// <summary>
        /// Backing store for AddedRoles, created on first access rather than at type
        /// initialisation.
        /// </summary>
        private static Dictionary<string, List<string>> myAddedRoles;
        /// <summary>
        /// Maps a database name (SqlConnection.Database) to the roles successfully installed in it.
        /// Entries are only appended and are never removed by DeleteAddedRoles.
        /// </summary>
        private static Dictionary<string, List<string>> AddedRoles
        {
            get
            {
                if (myAddedRoles == null)
                {
                    myAddedRoles = new Dictionary<string, List<string>>();
                }
                return myAddedRoles;
            }
        }
        /// <summary>
        /// Reporting roles installed into a company database. Each name has a case in
        /// GetResourceName, which turns it into a script resource key.
        /// </summary>
        private static readonly string[] GpReportingCompanyRoles =
        {
            "rpt_accounting manager",
            "rpt_accounts payable coordinator",
            "rpt_accounts receivable coordinator",
            "rpt_bookkeeper",
            "rpt_certified accountant",
            "rpt_collections manager",
            "rpt_customer service rep",
            "rpt_dispatcher",
            "rpt_executive",
            "rpt_human resource administrator",
            "rpt_materials manager",
            "rpt_operations manager",
            "rpt_order processor",
            "rpt_payroll",
            "rpt_production manager",
            "rpt_production planner",
            "rpt_project manager",
            "rpt_purchasing agent",
            "rpt_purchasing manager",
            "rpt_sales manager",
            "rpt_shipping and receiving",
            "rpt_shop supervisor",
            "rpt_warehouse manager"
        };

        /// <summary>
        /// Reporting roles installed into the system database. "rpt_human resource administrator"
        /// also appears in the company list; the systemRole flag makes GetResourceName pick the
        /// _System script here instead of the _Company one.
        /// </summary>
        private static readonly string[] GpReportingSystemRoles =
        {
            "rpt_all user",
            "rpt_human resource administrator"
        };

        #endregion

        #region Construction

        /// <summary>
        /// AddedRoles is static, so constructing any instance discards the install record for every
        /// database, including records that DeleteAddedRoles has not used yet.
        /// </summary>
        public GpRoleUpdater()
        {
            AddedRoles.Clear();
        }

        #endregion

        #region Public Statics

        /// <summary>
        /// Drops, in each given database, the roles that AddedRoles recorded for it. Databases with
        /// no entry in the map add nothing to the log.
        /// </summary>
        public static void DeleteAddedRoles(List<LogItem> logItems, params string[] connectionStrings)
        {
            // A single null or empty entry makes the method return without touching any database,
            // not just skip that entry.
            if (connectionStrings == null || connectionStrings.Any(string.IsNullOrEmpty))
            {
                return;
            }
            foreach (string connectionString in connectionStrings)
            {
                List<LogItem> logDeleteAddedRoles = new List<LogItem>();

                // The connection is not opened here. Database returns the catalog named in the
                // connection string, which is enough for the lookup, and DeleteRole opens the
                // connection when needed.
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    if (AddedRoles.ContainsKey(connection.Database))
                    {
                        // The power user role, if it was recorded, is dropped before every other
                        // recorded role.
                        if (AddedRoles[connection.Database].Any(r => r.Equals(GpPowerUserRole)))
                        {
                            DeleteRole(GpPowerUserRole, connection, logDeleteAddedRoles);
                        }
                        // Excludes the power user role because it was already dropped above.
                        foreach (string roleName in AddedRoles[connection.Database].Where(r => !r.Equals(GpPowerUserRole)))
                        {
                            DeleteRole(roleName, connection, logDeleteAddedRoles);
                        }
                    }
                    // The per-database caption is only logged when at least one delete was
                    // attempted.
                    if (logDeleteAddedRoles.Any())
                    {
                        logItems.Add(new LogItem(string.Format(GpUpdaterResources.LogDeleteRolesFromDatabaseCaption, connection.Database), logDeleteAddedRoles));
                    }
                }
            }
        }

        #endregion

        #region Private Statics

        /// <summary>
        /// Installs one role and logs the outcome into logItems. With overwrite, an existing role
        /// is dropped and re-created, and its members are carried over. Without overwrite, an
        /// existing role is left alone and is not recorded in AddedRoles, so DeleteAddedRoles will
        /// not drop it.
        /// </summary>
        private static void InstallRole(string roleName, bool systemRole, bool overwrite, SqlConnection connection, List<LogItem> logItems)
        {
            // The helpers below open the connection if it is closed. DeleteRole closes it, and
            // AddRole reopens it afterwards.
            if (connection.State == System.Data.ConnectionState.Closed)
            {
                connection.Open();
            }

            LogItem logInstallRole = new LogItem(string.Format(GpUpdaterResources.LogInstallRoleCaption, roleName));

            IEnumerable<string> associatedUsers = null;
            if (RoleExists(roleName, connection))
            {
                if (overwrite)
                {
                    // Members are read before the drop because DeleteRole strips them, and they
                    // are re-added after the script recreates the role.
                    associatedUsers = GetAssociatedUsers(roleName, connection);
                    // The drop is logged into a throwaway list, so a re-creation shows up as one
                    // install entry rather than a delete plus an install.
                    DeleteRole(roleName, connection, new List<LogItem>());
                }
                else
                {
                    logInstallRole.SetResult(LogItemResult.Information, GpUpdaterResources.LogAddRoleAlreadyExistsMessage);
                    logItems.Add(logInstallRole);
                    // This early return leaves the connection in whatever state RoleExists left
                    // it, which is open.
                    return;
                }
            }

            // If no script resource is found, AddRole runs nothing. The existence check that
            // follows then reports Failure.
            AddRole(roleName, systemRole, connection);

            // Success is judged by whether the role exists after the script runs, not by anything
            // the script returns.
            if (RoleExists(roleName, connection))
            {
                if (associatedUsers != null)
                {
                    foreach (string user in associatedUsers)
                    {
                        AlterRoleMember("sp_addrolemember", roleName, user, connection);
                    }
                }

                // The "updated" text is chosen whenever overwrite is set, even if the role did not
                // exist before.
                string logText = overwrite ? GpUpdaterResources.LogAddRoleUpdatedMessage : GpUpdaterResources.LogAddRoleSuccessfulMessage;
                logInstallRole.SetResult(LogItemResult.Success, logText);
                // Appends without checking for duplicates. Installing the same role twice on one
                // database records it twice.
                if (AddedRoles.TryGetValue(connection.Database, out List<string> roles))
                {
                    roles.Add(roleName);
                }
                else
                {
                    AddedRoles.Add(connection.Database, new List<string> { roleName });
                }
            }
            else
            {
                logInstallRole.SetResult(LogItemResult.Failure, GpUpdaterResources.LogAddRoleFailedMessage);
            }
            logItems.Add(logInstallRole);
            if (connection.State == System.Data.ConnectionState.Open)
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Runs the stored creation script for a role. The connection is left open on return.
        /// </summary>
        private static void AddRole(string roleName, bool systemRole, SqlConnection connection)
        {
            if (connection.State == System.Data.ConnectionState.Closed)
            {
                connection.Open();
            }

            // Unlisted role names get an empty resource key from GetResourceName. Anything that is
            // not a byte array leaves sqlData null, and nothing is executed.
            byte[] sqlData = Roles.ResourceManager.GetObject(GetResourceName(roleName, systemRole)) as byte[];
            if (sqlData != null)
            {
                using (MemoryStream stream = new MemoryStream(sqlData))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        // The whole decoded script is sent as a single command batch. StreamReader
                        // decodes it as UTF-8 unless a byte order mark indicates another encoding.
                        using (SqlCommand command = new SqlCommand(reader.ReadToEnd(), connection))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Drops a role after removing its members, because SQL Server refuses to drop a role that
        /// still has members. Appends one success or failure entry to logDeleteAddedRoles.
        /// </summary>
        private static void DeleteRole(string roleName, SqlConnection connection, List<LogItem> logDeleteAddedRoles)
        {
            LogItem logDeleteRole = new LogItem(string.Format(GpUpdaterResources.LogDeleteRoleCaption, roleName));
            if (connection.State == System.Data.ConnectionState.Closed)
            {
                connection.Open();
            }

            using (SqlCommand command = connection.CreateCommand())
            {
                // The member list is fetched on the already open connection, since
                // GetAssociatedUsers does not open it itself.
                IEnumerable<string> associatedUsers = GetAssociatedUsers(roleName, connection);
                if (associatedUsers != null)
                {
                    foreach (string user in associatedUsers)
                    {
                        AlterRoleMember("sp_droprolemember", roleName, user, connection);
                    }
                }
                // The role name is bracket-quoted with any ']' doubled, so a name such as a]b
                // becomes [a]]b] and stays a single identifier.
                command.CommandText = $"DROP ROLE [{roleName.Replace("]", "]]")}]";
                command.ExecuteNonQuery();
                // The outcome is decided by checking again whether the role still exists after
                // DROP ROLE.
                if (!RoleExists(roleName, connection))
                {
                    logDeleteRole.SetResult(LogItemResult.Success, GpUpdaterResources.LogDeleteRoleSuccessfulMessage);
                }
                else
                {
                    logDeleteRole.SetResult(LogItemResult.Failure, GpUpdaterResources.LogDeleteRoleFailureMessage);
                }
                logDeleteAddedRoles.Add(logDeleteRole);
            }
            // The connection is closed here, so callers that continue afterwards, like
            // InstallRole, rely on later helpers reopening it.
            if (connection.State == System.Data.ConnectionState.Open)
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Calls sp_addrolemember or sp_droprolemember, passing the role and member as named
        /// parameters. The connection stays open afterwards.
        /// </summary>
        private static void AlterRoleMember(string procedureName, string roleName, string memberName, SqlConnection connection)
        {
            if (connection.State == System.Data.ConnectionState.Closed)
            {
                connection.Open();
            }

            using (SqlCommand command = new SqlCommand(procedureName, connection))
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.Parameters.Add(new SqlParameter("@rolename", roleName));
                command.Parameters.Add(new SqlParameter("@membername", memberName));
                command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Reports whether any database principal with this name exists. DATABASE_PRINCIPAL_ID is
        /// not limited to roles, so a user with the same name also counts.
        /// </summary>
        private static bool RoleExists(string roleName, SqlConnection connection)
        {
            if (connection.State == System.Data.ConnectionState.Closed)
            {
                connection.Open();
            }
            // The server writes 0 or 1 into this output parameter, and it is read once the command
            // has run.
            SqlParameter parmReturn = new SqlParameter("@return", System.Data.SqlDbType.BigInt)
            {
                Direction = System.Data.ParameterDirection.Output
            };
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = "IF DATABASE_PRINCIPAL_ID(@roleName) IS NULL SET @return = 0 ELSE SET @return = 1";
                command.Parameters.Add(new SqlParameter("@roleName", roleName));
                command.Parameters.Add(parmReturn);
                command.ExecuteNonQuery();
            }
            return (Convert.ToInt64(parmReturn.Value) == 1);
        }

        /// <summary>
        /// Lists the members of roleName, and returns an empty list rather than null when there are
        /// none. The connection must already be open.
        /// </summary>
        private static IEnumerable<string> GetAssociatedUsers(string roleName, SqlConnection connection)
        {
            List<string> associatedUsers = new List<string>();
            // Without parameters, sp_helprolemember returns every role and member pair in the
            // database. Filtering happens on the client side.
            using (SqlCommand command = new SqlCommand("sp_helprolemember", connection))
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Column 0 holds the role name and column 1 the member name. string.Equals
                        // only matches a string value with exactly the same case.
                        if (roleName.Equals(reader[0]))
                        {
                            associatedUsers.Add((string)reader[1]);
                        }
                    }
                }
            }

            return associatedUsers;
        }

        /// <summary>
        /// Maps a role name to the key of its script in the Roles resources. The power user, human
        /// resource administrator and JetAllUsers roles have separate system and company scripts,
        /// chosen by systemRole. Unlisted names return string.Empty.
        /// </summary>
        private static string GetResourceName(string roleName, bool systemRole)
        {
            switch (roleName)
            {
                case "rpt_accounting manager":
                    return "GP_Accounting_Manager";
                case "rpt_accounts payable coordinator":
                    return "GP_Accounts_Payable_Coordinator";
                case "rpt_accounts receivable coordinator":
                    return "GP_Accounts_Receivable_Coordinator";
                case "rpt_all user":
                    return "GP_All_User";
                case "rpt_bookkeeper":
                    return "GP_Bookkeeper";
                case "rpt_certified accountant":
                    return "GP_Certified_Accountant";
                case "rpt_collections manager":
                    return "GP_Collections_Manager";
                case "rpt_customer service rep":
                    return "GP_Customer_Service_Rep";
                case "rpt_dispatcher":
                    return "GP_Dispatcher";
                case "rpt_executive":
                    return "GP_Executive";
                case "rpt_human resource administrator":
                    return systemRole ? "GP_Human_Resource_Administrator_System" : "GP_Human_Resource_Administrator_Company";
                case "rpt_materials manager":
                    return "GP_Materials_Manager";
                case "rpt_operations manager":
                    return "GP_Operations_Manager";
                case "rpt_order processor":
                    return "GP_Order_Processor";
                case "rpt_payroll":
                    return "GP_Payroll";
                case GpPowerUserRole:
                    return systemRole ? "GP_Power_User_System" : "GP_Power_User_Company";
                case "rpt_production manager":
                    return "GP_Production_Manager";
                case "rpt_production planner":
                    return "GP_Production_Planner";
                case "rpt_project manager":
                    return "GP_Project_Manager";
                case "rpt_purchasing agent":
                    return "GP_Purchasing_Agent";
                case "rpt_purchasing manager":
                    return "GP_Purchasing_Manager";
                case "rpt_sales manager":
                    return "GP_Sales_Manager";
                case "rpt_shipping and receiving":
                    return "GP_Shipping_and_Receiving";
                case "rpt_shop supervisor":
                    return "GP_Shop_Supervisor";
                case "rpt_warehouse manager":
                    return "GP_Warehouse_Manager";

                case JetAllUsersRole:
                    return systemRole ? "Jet_All_Users_System" : "Jet_All_Users_Company";

                case JetEssentialsGlUsersRole:
                    return "Jet_Essentials_GL_Users";

                default:
                    return string.Empty;
            }
        }

        #endregion

        /// <summary>
        /// Installs the selected roles into one company database. JetAllUsers and
        /// JetEssentialsGLUsers are installed with overwrite, so they are re-created and keep their
        /// members. Reporting roles are only added where missing, starting with the power user
        /// role. Does nothing for a null or empty connection string.
        /// </summary>
        public void InstallCompanyRoles(bool addAllUsersRole, bool addJetEssentialsRole, bool addGpReportingRoles, string connectionString, List<LogItem> logItems)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return;
            }
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                List<LogItem> logInstallRoles = new List<LogItem>();
                if (addAllUsersRole)
                {
                    InstallRole(JetAllUsersRole, false, true, connection, logInstallRoles);
                }

                if (addJetEssentialsRole)
                {
                    InstallRole(JetEssentialsGlUsersRole, false, true, connection, logInstallRoles);
                }

                if (addGpReportingRoles)
                {
                    InstallRole(GpPowerUserRole, false, false, connection, logInstallRoles);
                    foreach (string role in GpReportingCompanyRoles)
                    {
                        InstallRole(role, false, false, connection, logInstallRoles);
                    }
                }
                if (logInstallRoles.Any())
                {
                    // All role results for this database are grouped under one caption that names
                    // it.
                    logItems.Add(new LogItem(string.Format(GpUpdaterResources.LogInstallRolesCaption, connection.Database), logInstallRoles));
                }
            }
        }

        /// <summary>
        /// Installs the selected roles into the system database, passing systemRole = true so that
        /// the _System scripts are used. There is no Jet Essentials option here, and the reporting
        /// set comes from GpReportingSystemRoles.
        /// </summary>
        public void InstallSystemRoles(bool addAllUsersRole, bool addGpReportingRoles, string connectionString, List<LogItem> logItems)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return;
            }
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                List<LogItem> logInstallRoles = new List<LogItem>();
                if (addAllUsersRole)
                {
                    InstallRole(JetAllUsersRole, true, true, connection, logInstallRoles);
                }

                if (addGpReportingRoles)
                {
                    InstallRole(GpPowerUserRole, true, false, connection, logInstallRoles);
                    foreach (string role in GpReportingSystemRoles)
                    {
                        InstallRole(role, true, false, connection, logInstallRoles);
                    }
                }
                if (logInstallRoles.Any())
                {
                    // Uses its own caption resource, distinct from the one used for company
                    // databases.
                    logItems.Add(new LogItem(string.Format(GpUpdaterResources.LogInstallRolesToDatabaseCaption, connection.Database), logInstallRoles));
                }
            }
        }

    }
}
