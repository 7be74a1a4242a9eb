/*
 * Provides one process-wide settings object read from ServiceSettings.config next to the executing
 * assembly, and builds connection strings and URIs from its keys. The Instance getter creates the
 * object on first use. The private constructor passes the file path to the ServiceSettingsFile
 * base, or an empty string when the file is missing. GetSqlConnectionString builds the SQL Server
 * string that GetEntityConnectionString wraps.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using BelviDor.Database;
using Telrirex.Services.Shared;

namespace Telrirex.Services
{
    public class ServiceSettings
        : ServiceSettingsFile
    {
        #region Fields
        private static ServiceSettings myInstance;
        #endregion

        #region Properties
        public static ServiceSettings Instance
        {
            get
            {
                if (myInstance == null)
                {
                    myInstance = new ServiceSettings();
                }

                return myInstance;
            }
        }

        private static string AssemblyDirectory
        {
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }
        #endregion

        #region Constructors
        private ServiceSettings()
            : base(GetServiceSettingsPath())
        {
        }
        #endregion

        #region Public Functions
        public string GetSqlConnectionString()
        {
            // Create database connection
            SqlConnectionStringBuilder connectionBuilder = new SqlConnectionStringBuilder();
            connectionBuilder.DataSource = this["DatabaseServer"];
            connectionBuilder.InitialCatalog = this["DatabaseName"];
            // Only the exact value Windows selects integrated security; any other value uses the
            // username and password keys.
            connectionBuilder.IntegratedSecurity = this["DatabaseSecurity"] == "Windows";
            if (!connectionBuilder.IntegratedSecurity)
            {
                connectionBuilder.UserID = this["DatabaseUsername"];
                connectionBuilder.Password = this["DatabaseUserPassword"];
            }

            // Multiple active result sets are always enabled.
            connectionBuilder.MultipleActiveResultSets = true;

            return connectionBuilder.ToString();
        }

        public string GetEntityConnectionString()
        {
            return ServiceDatabaseUtility.CreateEntityConnectionString(GetSqlConnectionString());
        }

        public Uri GetHttpsUri(string uriFormatString)
        {
            if (string.IsNullOrEmpty(uriFormatString))
            {
                throw new ArgumentNullException(nameof(uriFormatString));
            }

            return new Uri(string.Format(uriFormatString, "https", this["ServiceTierHost"], this["HttpsPort"]));
        }

        private static string GetServiceSettingsPath()
        {
            string settingsPath = Path.Combine(AssemblyDirectory, "ServiceSettings.config");
            // When the file is absent, the base class receives an empty path instead of a missing
            // file's path.
            return File.Exists(settingsPath) ? settingsPath : string.Empty;
        }
        #endregion
    }
}
