using System;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.AnalysisServices.AdomdClient;
using Microsoft.Data.SqlClient;

using Admdc = Microsoft.AnalysisServices.AdomdClient;


namespace GartaDex
{
    /// <summary>
    /// Provides static utility methods to manage database connections.
    /// </summary>
    internal static class DatabaseUtility
    {
        #region Nested Types

        /// <summary>
        /// Private container for SQL error numbers.
        /// </summary>
        public class SqlErrorNumbers
        {
            /// <summary>
            /// Invalid column.
            /// </summary>
            public const int InvalidColumn = 207;

            /// <summary>
            /// Invalid object.
            /// </summary>
            public const int InvalidObject = 208;

            /// <summary>
            /// Login failed.
            /// </summary>
            public const int LoginFailed = 18456;

            /// <summary>
            /// Login already has an account.
            /// </summary>
            public const int LoginAlreadyHasAccount = 15063;
        }

        #endregion

        #region Constants and Fields

        /// <summary>
        /// Schema name for SQL databases.
        /// </summary>
        private static readonly string SqlDatabaseSchemaName = "DATABASES";

        /// <summary>
        /// The SQL database name column.
        /// </summary>
        private static readonly string SqlDatabaseNameColumn = "DATABASE_NAME";

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Gets the list of database names on the server that the current Windows account has access.
        /// </summary>
        /// <param name="serverName">
        /// The server name.
        /// </param>
        /// <returns>
        /// The list of database names on the server.
        /// </returns>
        public static string[] GetSqlDatabases(string serverName)
        {
            // Uses Windows authentication with no credentials.
            return GetSqlDatabases(serverName, true, null, null);
        }

        /// <summary>
        /// Gets the list of database names on the server that the current Windows account has access.
        /// </summary>
        /// <param name="serverName">
        /// The server name.
        /// </param>
        /// <param name="useWindowsAuthentication">
        /// Whether or not to use windows authentication.
        /// </param>
        /// <param name="userId">
        /// The SQL user id.
        /// </param>
        /// <param name="password">
        /// The SQL user password.
        /// </param>
        /// <returns>
        /// The list of database names on the server.
        /// </returns>
        public static string[] GetSqlDatabases(string serverName, bool useWindowsAuthentication, string userId, string password, SqlAuthenticationMethod? AuthType = null)
        {
            if (serverName == null)
            {
                throw new ArgumentNullException("serverName");
            }

            var localDatabases = new SortedList<string, string>();
            // This name match is case-sensitive, so the system databases are filtered out only
            // when their names come back in lower case.
            var systemDatabases = new List<string>() { "master", "model", "msdb", "tempdb" };
            using (var connection = new SqlConnection(GetSqlDatabasesConnectionString(serverName, useWindowsAuthentication, userId, password, AuthType)))
            {
                connection.Open();
                // The schema is read into a DataTable, so the connection can be closed before the
                // rows are processed.
                var allDatabases = connection.GetSchema(SqlDatabaseSchemaName);
                connection.Close();

                foreach (DataRow row in allDatabases.Rows)
                {
                    var name = Convert.ToString(row[SqlDatabaseNameColumn]);
                    // SortedList keeps the names unique and returns them in ordinal-sorted order.
                    if (!localDatabases.ContainsKey(name) && !systemDatabases.Contains(name))
                    {
                        localDatabases.Add(name, name);
                    }
                }

                return localDatabases.Values.ToArray();
            }
        }

        /// <summary>
        /// Gets the SQL database connection string.
        /// </summary>
        /// <param name="server">
        /// The server uri.
        /// </param>
        /// <param name="useWindowsAuthentication">
        /// Whether or not to use windows authentication.
        /// </param>
        /// <param name="userId">
        /// The SQL user id.
        /// </param>
        /// <param name="password">
        /// The SQL user password.
        /// </param>
        /// <returns>
        /// The SQL database connection string.
        /// </returns>
        public static string GetSqlDatabasesConnectionString(string server, bool useWindowsAuthentication, string userId, string password, SqlAuthenticationMethod? AuthType = null)
        {
            var sb = new SqlConnectionStringBuilder
            {
                DataSource = server,
                TrustServerCertificate = true,
            };

            // When no AuthType is given, the useWindowsAuthentication flag alone chooses between
            // integrated security and a SQL login.
            if (!AuthType.HasValue)
            {
                sb.IntegratedSecurity = useWindowsAuthentication;
                if (!useWindowsAuthentication)
                {
                    sb.UserID = userId;
                    sb.Password = password;
                }
            }
            else
            {
                if (AuthType.HasValue)
                {
                    switch (AuthType.GetValueOrDefault())
                    {
                        // NotSpecified is treated as Windows integrated security.
                        case SqlAuthenticationMethod.NotSpecified:
                            sb.IntegratedSecurity = true;
                            break;
                        case SqlAuthenticationMethod.SqlPassword:
                            sb.IntegratedSecurity = false;
                            sb.UserID = userId;
                            sb.Password = password;
                            break;
                        case SqlAuthenticationMethod.ActiveDirectoryPassword:
                            sb.IntegratedSecurity = false;
                            sb.Authentication = SqlAuthenticationMethod.ActiveDirectoryPassword;
                            sb.UserID = userId;
                            sb.Password = password;
                            break;
                        // Any other AuthType value leaves the builder with only the server and the
                        // certificate setting.
                        case SqlAuthenticationMethod.ActiveDirectoryIntegrated:
                            sb.IntegratedSecurity = false;
                            sb.Authentication = AuthType.Value;
                            break;
                        case SqlAuthenticationMethod.ActiveDirectoryInteractive:
                            {
                                sb.IntegratedSecurity = false;
                                sb.Authentication = AuthType.Value;
                                sb.UserID = userId;
                                break;
                            }
                        case SqlAuthenticationMethod.ActiveDirectoryServicePrincipal:
                            {
                                sb.IntegratedSecurity = false;
                                sb.Authentication = AuthType.Value;
                                sb.UserID = userId;
                                sb.Password = password;
                                break;
                            }
                    }
                }
            }

            return sb.ConnectionString;
        }

        /// <summary>
        /// Gets the list of database names on the server that the current Windows account has access.
        /// </summary>
        /// <param name="serverName">
        /// The server name.
        /// </param>
        /// <param name="useWindowsAuthentication">
        /// Whether or not to use windows authentication.
        /// </param>
        /// <param name="domain">
        /// The Windows authentication domain.
        /// </param>
        /// <param name="userId">
        /// The SQL user id.
        /// </param>
        /// <param name="password">
        /// The Sql user password.
        /// </param>
        /// <returns>
        /// The list of database names on the server.
        /// </returns>
        public static string[] GetCubeDatabases(string serverName, bool useWindowsAuthentication, string domain = null, string userId = null, string password = null)
        {
            var localDatabases = new SortedList<string, string>();
            // A null or empty server returns an empty array without making a connection.
            if (!string.IsNullOrEmpty(serverName))
            {
                // The credentials flag is the inverse of useWindowsAuthentication. The database is
                // empty, so the connection is not bound to any catalog.
                using (var connection = new AdomdConnection(GetCubeConnectionString(serverName, string.Empty, !useWindowsAuthentication, domain, userId, password)))
                {
                    connection.Open();

                    var allDatabases = connection.GetSchemaDataSet(AdomdSchemaGuid.Catalogs, new object[0]);
                    foreach (DataRow row in allDatabases.Tables[0].Rows)
                    {
                        var name = Convert.ToString(row["CATALOG_NAME"]);

                        // Duplicate catalog names are dropped, and the results come back sorted.
                        if (!localDatabases.ContainsKey(name))
                        {
                            localDatabases.Add(name, name);
                        }
                    }
                }
            }

            return localDatabases.Values.ToArray();
        }

        /// <summary>
        /// Gets the SQL database connection string.
        /// </summary>
        /// <param name="server">
        /// The server uri.
        /// </param>
        /// <param name="database">
        /// The database.
        /// </param>
        /// <param name="includeCredentials">
        /// Includes credential in connection string
        /// </param>
        /// <param name="domain">
        /// The Windows authentication domain.
        /// </param>
        /// <param name="userId">
        /// The SQL user id.
        /// </param>
        /// <param name="password">
        /// The SQL user password.
        /// </param>
        /// <returns>
        /// The SQL database connection string.
        /// </returns>
        public static string GetCubeConnectionString(string server, string database, bool includeCredentials, string domain = "", string userId = "", string password = "")
        {
            var builder = new OleDbConnectionStringBuilder
            {
                Provider = "MSOLAP",
                DataSource = server ?? string.Empty
            };

            if (!string.IsNullOrEmpty(database))
            {
                builder["Initial Catalog"] = database;
            }

            if (includeCredentials)
            {
                SetConnectionStringCredentials(builder, userId, domain, password);
            }
            else
            {
                // Without credentials, SSPI integrated security is used.
                builder["Integrated Security"] = "SSPI";
            }

            // For example, server "srv" and database "Sales" produce the MSOLAP provider, with srv
            // as the data source, Sales as the initial catalog, and Integrated Security=SSPI.
            return builder.ToString();
        }

        /// <summary>
        /// Determines whether or not the server is the local server.
        /// </summary>
        /// <param name="server">
        /// The server name.
        /// </param>
        /// <returns>
        /// Returns <c>true</c> if the server is the local server.
        /// </returns>
        public static bool IsLocalServer(string server)
        {
            // A null or empty server name counts as local.
            if (string.IsNullOrEmpty(server))
            {
                return true;
            }

            // The following extracts out the SQL server name from a connection string.  
            // Example Valid Connection Strings:
            //    .
            //    .\sqlexpress
            //    localhost
            //    localhost\sqlexpress
            //    (local)
            //    (local)\sqlexpress
            //
            // regular expression string:   	^\.|\(local\)|localhost|127.0.0.1|(?<Server>[\w_-]+)(\.[\w]+\.[\w]+)?[\s]*(,[\s]*[\d]+)?[\s]*(\\[\s]*[\S]+)?$
            //
            // breaking down the regular expression:
            //
            //  matching		 						                          (?<Server>[\w_-]+)(\.[\w]+\.[\w]+)?[\s]*(,[\s]*[\d]+)?[\s]*(\\[\s]*[\S]+)?$
            //  new line or no white space		                        ^
            //  a server name						                          [\w_-]+ (note \w includes chars, digits, and _)
            //  a domain optionally 				                      (\.[\w]+\.[\w]+)?
            //  an optional delimiter with white space before and 
            //  after it							                            [\s]*
            //  a port delimiter (,)				                      (,
            //  white space to the optional port					        [\s]*
            //  optional port (one or more digits)					      [\d]+)?
            //  optional white space 				                      [\s]*
            //  .... white space between the SQL server name and 
            //  the instance name, we do NOT, at this time have to 
            //  worry about this case since we are assuming we have 
            //  a valid instance name.  This might require a check 
            //  in the future however.
            //  escape char							                          (\\
            //  white space or one or more instance names		          [\s]*[\S]+)?$

            var regex = @"^\.|\(local\)|localhost|127.0.0.1|(?<Server>[\w_-]+)(\.[\w]+\.[\w]+)?[\s]*(,[\s]*[\d]+)?[\s]*(\\[\s]*[\S]+)?$";

            // Run the regular expression against the connection string, acquiring the 
            // SQL server name.
            var match = Regex.Match(server, regex, RegexOptions.IgnoreCase);
            if (match.Success)
            {
                // When a shortcut alternative matched, Server is empty, and the empty value is
                // treated as local below.
                server = match.Groups["Server"].Value;
            }

            // Determine if the server name is the same as machine name.
            return string.IsNullOrEmpty(server) || server.IsEquivalentTo(Environment.MachineName);
        }

        /// <summary>
        /// Sets the connection string credentials.
        /// </summary>
        /// <param name="builder">
        /// The connection string builder.
        /// </param>
        /// <param name="userId">
        /// The user id.
        /// </param>
        /// <param name="domain">
        /// The domain.
        /// </param>
        /// <param name="password">
        /// The password.
        /// </param>
        private static void SetConnectionStringCredentials(OleDbConnectionStringBuilder builder, string userId, string domain, string password)
        {
            // PersistSecurityInfo is set to true so that the password stays in the connection
            // string after the connection is opened.
            builder.PersistSecurityInfo = true;
            if (!string.IsNullOrWhiteSpace(userId))
            {
                builder["User ID"] = string.IsNullOrWhiteSpace(domain) ? userId : string.Format("{0}\\{1}", domain, userId);
            }

            // A password is written only when a user id is present. With no user id, neither key
            // is set, even though PersistSecurityInfo is true.
            if (!string.IsNullOrWhiteSpace(userId) && !string.IsNullOrWhiteSpace(password))
            {
                builder["Password"] = password;
            }
        }

        #endregion
    }
}
