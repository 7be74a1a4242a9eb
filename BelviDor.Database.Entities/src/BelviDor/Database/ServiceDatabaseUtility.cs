using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel;
using Telrirex.Services.Shared;
using GartaDex;
using BelviDor.Database.Entities;

namespace BelviDor.Database
{
    /// <summary>
    /// Provides utility methods to query the database for service.
    /// </summary>
    public class ServiceDatabaseUtility
    {
        #region Schema 

        /// <summary>
        /// The schema version of the database this method expects.
        /// </summary>
        public static readonly Version SchemaVersion = new Version(2, 10, 1);

        /// <summary>
        /// One step of the schema upgrade: the target version it brings the database to, and the
        /// embedded script resources run to get there.
        /// </summary>
        private class SchemaUpgradePackage
        {
            public Version Version { get; private set; }

            /// <summary>
            /// Resource names looked up in the Resources assembly, run in array order; each must be
            /// stored as a byte array.
            /// </summary>
            public string[] FileNames { get; private set; }

            public SchemaUpgradePackage(Version version, params string[] fileNames)
            {
                Version = version;
                FileNames = fileNames;
            }

        }

        /// <summary>
        /// Must stay in ascending version order: each package is checked against the version
        /// re-read after the previous one ran, so a later package relies on the scripts before it.
        /// </summary>
        private static IEnumerable<SchemaUpgradePackage> SchemaUpgradePackages
        {
            get
            {
                yield return new SchemaUpgradePackage(new Version(2, 1), "SchemaUpdate_2_1");
                yield return new SchemaUpgradePackage(new Version(2, 2), "SchemaUpdate_2_2");
                yield return new SchemaUpgradePackage(new Version(2, 3), "SchemaUpdate_2_3");
                yield return new SchemaUpgradePackage(new Version(2, 4), "SchemaUpdate_2_4");
                yield return new SchemaUpgradePackage(new Version(2, 5), "SchemaUpdate_2_5");
                yield return new SchemaUpgradePackage(new Version(2, 6), "SchemaUpdate_2_6");
                yield return new SchemaUpgradePackage(new Version(2, 7), "SchemaUpdate_2_7");
                yield return new SchemaUpgradePackage(new Version(2, 8), "SchemaUpdate_2_8");
                // Version(2, 8) has Build -1 and Version(2, 8, 0) has Build 0, so on a 2.8
                // database the 2.8.0 package still counts as newer by build.
                yield return new SchemaUpgradePackage(new Version(2, 8, 0), "SchemaUpdate_2_8_0");
                yield return new SchemaUpgradePackage(new Version(2, 8, 1), "SchemaUpdate_2_8_1");
                yield return new SchemaUpgradePackage(new Version(2, 8, 2), "SchemaUpdate_2_8_2");
                yield return new SchemaUpgradePackage(new Version(2, 8, 3), "SchemaUpdate_2_8_3");
                yield return new SchemaUpgradePackage(new Version(2, 9, 0), "SchemaUpdate_2_9_0");
                yield return new SchemaUpgradePackage(new Version(2, 9, 1), "SchemaUpdate_2_9_1");
                yield return new SchemaUpgradePackage(new Version(2, 10, 0), "SchemaUpdate_2_10_0");
                // The last entry should match SchemaVersion; both step scripts run one after
                // another under the same version check.
                yield return new SchemaUpgradePackage(new Version(2, 10, 1), "SchemaUpdate_2_10_1_Step1", "SchemaUpdate_2_10_1_Step2");
            }
        } 

        #endregion

        #region Constants

        /// <summary>
        /// Name of the configured entity connection string used when no connection string is passed
        /// in.
        /// </summary>
        private const string JetConfigurationConnectionStringName = "JetServiceEntities";
        private const string EntityConnectionStringMetadata = "res://*/Entities.JetServiceEntities.csdl|res://*/Entities.JetServiceEntities.ssdl|res://*/Entities.JetServiceEntities.msl";

        private const string ClassName = "ServiceDatabaseUtility";
        #endregion

        /// <summary>
        /// Upgrades the database.
        /// </summary>
        public static string UpgradeDatabase(string connectionString)
        {
            // Any failure, including a failed script, is caught below and reported as an empty
            // string; scripts that already ran stay applied, as there is no transaction.
            try
            {
                Version currentVersion;
                // The version read here is the one returned, so the result is the version before
                // the upgrade, not after it.
                if (!TryGetSchemaVersion(connectionString, out currentVersion))
                {
                    throw new InvalidOperationException("Unable to parse schema version.");
                }

                var resourceManager = new System.Resources.ResourceManager("BelviDor.Database.Resources.Resources", typeof(Resources.Resources).Assembly);

                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    foreach (var schemaUpgradePackage in SchemaUpgradePackages)
                    {
                        Version checkVersion;
                        // Re-read on every package so each script sees the version the previous
                        // script wrote. This opens a separate connection while the upgrade
                        // connection stays open.
                        if (!TryGetSchemaVersion(connectionString, out checkVersion))
                        {
                            throw new InvalidOperationException("Unable to parse schema version.");
                        }

                        // Argument order matters: the database version goes first and the package
                        // version second.
                        if (CanUpgradeDatabase(checkVersion, schemaUpgradePackage.Version))
                        {
                            foreach (var fileName in schemaUpgradePackage.FileNames)
                            {
                                // A missing resource gives null here, and the MemoryStream
                                // constructor then throws, which aborts the upgrade through the
                                // outer catch.
                                using (var stream = new System.IO.MemoryStream(resourceManager.GetObject(fileName) as byte[]))   // pass the bytes to a Stream Object.
                                {
                                    using (var reader = new System.IO.StreamReader(stream))
                                    {
                                        // The whole script is sent as one batch, so scripts cannot
                                        // use GO separators.
                                        using (var command = new SqlCommand(reader.ReadToEnd(), connection))
                                        {
                                            command.ExecuteNonQuery();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Two components only, so a 2.8.3 database reports "2.8".
                return currentVersion.ToString(2);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Determines if this database needs updating. It will be updated if the major version matches and the package's minor version, or its build version within the same minor version, is newer than the database's.
        /// </summary>
        private static bool CanUpgradeDatabase(Version currentVersion, Version checkVersion)
        {
            // Builds are compared only when minors are equal. For example, database 2.8.1 against
            // package 2.8.3 gives true, database 2.9.0 against package 2.8.3 gives false, and a
            // different major always gives false.
            var majorMatch = checkVersion.Major == currentVersion.Major;
            var minorMatch = checkVersion.Minor > currentVersion.Minor;
            var sameMinor = checkVersion.Minor == currentVersion.Minor;
            var buildMatch = checkVersion.Build > currentVersion.Build;

            return (majorMatch && (minorMatch || (sameMinor && buildMatch)));
        }

        /// <summary>
        /// Tries the three-column layout first and falls back to Major and Minor only, for tables
        /// without a Revision column. Returns false with an empty Version if both fail. A null or
        /// empty string throws rather than returning false.
        /// </summary>
        private static bool TryGetSchemaVersion(string connectionString, out Version version)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException("connectionString");
            }

            try
            {
                // The Revision column becomes Version.Build, since it is the third dotted
                // component.
                version = GetSchemaVersion(connectionString, new[] { "[Major]", "[Minor]", "[Revision]" });

                return true;
            }
            catch { }

            try
            {
                version = GetSchemaVersion(connectionString, new[] { "[Major]", "[Minor]" });

                return true;
            }
            catch { }

            version = new Version();

            return false;
        }

        /// <summary>
        /// Reads the first row of SchemaVersion, joining the listed columns with dots. An empty
        /// table gives new Version(), which is 0.0.
        /// </summary>
        private static Version GetSchemaVersion(string connectionString, IEnumerable<string> columns)
        {
            // Create the SQL connection with the configuration settings.
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    // The column names are inserted into the SQL text as they are, so only the
                    // fixed bracketed names passed by TryGetSchemaVersion should reach this.
                    command.CommandText = string.Concat(@"SELECT ", columns.Join(", "), " FROM [SchemaVersion]");

                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            reader.Read(); // just read the top row.
                            var buildVersion = new System.Text.StringBuilder();

                            for (int index = 0; index < columns.Count(); index++)
                            {
                                // Append the period before appending anything but the first index!
                                if (index != 0)
                                {
                                    buildVersion.Append(@".");
                                }

                                // Append the value we have retrieved
                                buildVersion.Append(reader.GetInt32(index));
                            }

                            return Version.Parse(buildVersion.ToString());
                        }
                    }
                }
            }

            return new Version();
        }

        /// <summary>
        /// Creates a new connection and attempts to open it.
        /// </summary>
        /// <param name="connectionString">The connection string to use to connect to the test database.</param>
        /// <exception cref="System.ServiceModel.FaultException&lt;TestConnectionFault&gt;">
        /// If the <see cref="System.Data.SqlClient.SqlConnection.Open()"/> method throws a <see cref="ConfigurationErrorsException"/>, an <see cref="SqlException"/>, or an <see cref="InvalidOperationException"/>.
        /// </exception>
        public static void TestDatabaseConnection(string connectionString)
        {
            // Only these three exception types become TestConnectionFault; anything else passes
            // through unchanged.
            using (var connection = new SqlConnection(connectionString))
            {
                try
                {
                    connection.Open();
                }
                catch (ConfigurationErrorsException ex)
                {
                    throw new FaultException<TestConnectionFault>(new TestConnectionFault(ex.Message, ex.Serialize()));
                }
                catch (SqlException ex)
                {
                    throw new FaultException<TestConnectionFault>(new TestConnectionFault(ex.Message, ex.Serialize()));
                }
                catch (InvalidOperationException ex)
                {
                    throw new FaultException<TestConnectionFault>(new TestConnectionFault(ex.Message, ex.Serialize()));
                }
            }
        }

        /// <summary>
        /// Verifies each table definition stored in the  Entity Framework metadata resource exists in the specific SQL Server database.
        /// </summary>
        /// <param name="entities">The entites for which to check the validity of</param>
        /// <param name="connectionString">Their connection string. This parameter is rquired to connect to the database.</param>
        public static void ValidateTables(JetServiceEntities entities, string connectionString = null)
        {
            // With no connection string this uses the configured entity connection instead.
            using (var connection = CreateSqlConnection(connectionString))
            {
                connection.Open();

                try
                {
                    // Table names of the target database, compared by exact, case-sensitive string
                    // match against the storage model.
                    var schemaTable = connection.GetSchema(@"Tables");

                    // Opening the EF connection and reading a row makes EF load the storage-space
                    // metadata, which must happen before the SSpace lookup; otherwise that item
                    // collection is not available.
                    entities.Database.Connection.Open(); // This will set all aspects of the connection to ready.
                    ForceLoadEntityStorageSpaceMetadata(entities);

                    // Compare the known set of tables with those that were collected from the supplied database here.
                    if (((System.Data.Entity.Infrastructure.IObjectContextAdapter)entities).ObjectContext.MetadataWorkspace.GetItemCollection(System.Data.Entity.Core.Metadata.Edm.DataSpace.SSpace)
                        .GetItems<System.Data.Entity.Core.Metadata.Edm.EntityContainer>().Single()
                        .BaseEntitySets.OfType<System.Data.Entity.Core.Metadata.Edm.EntitySet>().Where(s => !s.MetadataProperties.Contains(@"Type")
                        || s.MetadataProperties[@"Type"].ToString() == "Tables")
                        .Select(table => table.MetadataProperties.Contains(@"Table")
                        && table.MetadataProperties[@"Table"].Value != null ? table.MetadataProperties[@"Table"].Value.ToString() : table.Name)
                        .Select(tableName => MatchSchema(schemaTable, tableName)).Any(found => !found))
                    {
                        // We didn't find a table.
                        var version = entities.SchemaVersions.FirstOrDefault();

                        // Schema v1.0.0 does not contain a revision number. Try to detect this with an exception.
                        if (version != null && version.Major == 1)
                        {
                            throw new FaultException<SchemaVersionValidationFault>(new SchemaVersionValidationFault());
                        }

                        // Schema 1.0.1 and above should contain a revision number.
                        throw new FaultException<SchemaTableValidationFault>(new SchemaTableValidationFault());
                    }
                }
                finally
                {
                    // Close and Dispose here repeat what the using block already does, and calling
                    // them twice does no harm.
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Verifies the database SchemaVersion table is valid. This means the table exists, there is at least one entry, and the schema version matches that of the service.
        /// </summary>
        /// <param name="entities">The entites for which to check the validity of</param>
        /// <exception cref="System.ServiceModel.FaultException&lt;SchemaVersionValidationFault&gt;"></exception>
        public static void ValidateSchemaVersion(JetServiceEntities entities)
        {
            // Null is checked before the try, so it is not turned into a fault.
            if (ReferenceEquals(entities, null))
            {
                throw new ArgumentNullException("entities");
            }

            // Only SqlException is converted; FaultExceptions thrown inside the try propagate as
            // they are.
            try
            {
                var version = entities.SchemaVersions.FirstOrDefault();

                if (version == null)
                {
                    throw new FaultException<SchemaVersionValidationFault>(new SchemaVersionValidationFault());
                }

                // Other checks. Check that the Major, Minor, and Build version match this instance.
                if (!VersionIsValid(version))
                {
                    throw new FaultException<SchemaVersionValidationFault>(new SchemaVersionValidationFault());
                }
            }
            catch (SqlException ex)
            {
                throw ConvertSqlException(ex);
            }
        }

        /// <summary>
        /// Creates the entities and fixes the connection string to correctly use the identifying information necessary for the Entity Framework.
        /// the new corrected connection string is returned and shouldbe used to interact with database.
        /// </summary>
        /// <param name="connectionString">The connection string to to use to create / update the entities.</param>
        /// <param name="providerConnectionString">The correct connection string to use with successful created entities.</param>
        /// <returns></returns>
        public static JetServiceEntities CreateEntities(string connectionString, out string providerConnectionString)
        {
            // Returns entities for the given connection string, or for the configured one when it
            // is empty. In that case providerConnectionString is taken from the configured entity
            // string.
            JetServiceEntities returnValue;

            try
            {
                providerConnectionString = connectionString;
                var entityConnectionString = GetEntityConnectionString(connectionString);

                // Instantiate the entities based on the fixed connection string.
                returnValue = new JetServiceEntities(entityConnectionString.ToString());

                if (string.IsNullOrEmpty(connectionString))
                {
                    providerConnectionString = entityConnectionString.ProviderConnectionString;
                }

                return returnValue;
            }
            catch (ArgumentException)
            {
                // A malformed connection string raises ArgumentException, either from the builder
                // or from the EF constructor, and becomes InvalidConnectionStringFault.
                throw new FaultException<InvalidConnectionStringFault>(new InvalidConnectionStringFault());
            }
        }

        /// <summary>
        /// Wraps a plain SqlClient string into an EF entity connection string using the embedded
        /// model metadata.
        /// </summary>
        public static string CreateEntityConnectionString(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException("connectionString");
            }

            var returnValue = new System.Data.Entity.Core.EntityClient.EntityConnectionStringBuilder { ProviderConnectionString = connectionString, Provider = "System.Data.SqlClient", Metadata = EntityConnectionStringMetadata };

            return returnValue.ToString();
        }

        #region Helpers

        /// <summary>
        /// Creates a sql connection that matches the JetServiceEntities entity connection string.
        /// </summary>
        /// <param name="entityConnectionString"></param>
        /// <returns></returns>
        private static SqlConnection CreateSqlConnection(string entityConnectionString = null)
        {
            if (string.IsNullOrEmpty(entityConnectionString))
            {
                entityConnectionString = ConfigurationManager.ConnectionStrings[JetConfigurationConnectionStringName].ConnectionString;
            }
            else
            {
                entityConnectionString = CreateEntityConnectionString(entityConnectionString);
            }

            return new SqlConnection(new EntityConnectionStringBuilder(entityConnectionString).ProviderConnectionString);
        }

        /// <summary>
        /// Forces the connection to load the csdl, ssdl, and storage model metadata resources which have been stored in the executing assembly's resources.
        /// </summary>
        /// <param name="entities">The instance of the object to force read the metadata for.</param>
        /// <exception cref="System.ServiceModel.FaultException&lt;SchemaTableValidationFault&gt;">
        /// If the schema version could not be read from the database.
        /// </exception>
        private static void ForceLoadEntityStorageSpaceMetadata(JetServiceEntities entities)
        {
            try
            {
                // Any EntityCommandExecutionException, such as a missing SchemaVersion table,
                // becomes a table validation fault.
                var item = entities.SchemaVersions.FirstOrDefault();

                if (item != null)
                {
                    var value = item.Major; // This will read the item result if it is not null.
                }
            }
            catch (System.Data.Entity.Core.EntityCommandExecutionException)
            {
                // Could not read the database schema version. Throw a table validation fault.
                throw new FaultException<SchemaTableValidationFault>(new SchemaTableValidationFault());
            }
        }

        /// <summary>
        /// The stored Revision is compared with SchemaVersion.Build, because the third Version
        /// component is Build. Version.Revision would be -1 here.
        /// </summary>
        private static bool VersionIsValid(SchemaVersion version)
        {
            return version.Major == BelviDor.Database.ServiceDatabaseUtility.SchemaVersion.Major && version.Minor == BelviDor.Database.ServiceDatabaseUtility.SchemaVersion.Minor && version.Revision == BelviDor.Database.ServiceDatabaseUtility.SchemaVersion.Build;
        }

        private static bool MatchSchema(DataTable schemaTable, string metaTable)
        {
            var found = false;

            foreach (DataRow row in schemaTable.Rows)
            {
                if (row[@"TABLE_NAME"].ToString() == metaTable)
                {
                    found = true;
                    break;
                }
            }

            return found;
        }

        private static Exception ConvertSqlException(SqlException ex)
        {
            if (ReferenceEquals(ex, null))
            {
                throw new ArgumentNullException("ex");
            }

            // SQL Server error 207 is an invalid column name and 208 an invalid object name, which
            // both mean a schema mismatch; every other error is reported as a connection fault.
            if (ex.Number == 207 || ex.Number == 208) // Invalid column (207) or object name (208) given.
            {
                return new FaultException<InvalidSchemaFault>(new InvalidSchemaFault(ex.Message, ex.Serialize()));
            }
            else
            {
                return new FaultException<InvalidDatabaseConnectionFault>(new InvalidDatabaseConnectionFault(ex.Message, ex.Serialize()));
            }
        }

        private static EntityConnectionStringBuilder GetEntityConnectionString(string connectionString = null)
        {
            string entityConnectionString;

            if (string.IsNullOrEmpty(connectionString))
            {
                entityConnectionString = ConfigurationManager.ConnectionStrings[JetConfigurationConnectionStringName].ConnectionString;
            }
            else
            {
                entityConnectionString = CreateEntityConnectionString(connectionString);
            }

            return new EntityConnectionStringBuilder(entityConnectionString);
        }

        #endregion
    }
}
