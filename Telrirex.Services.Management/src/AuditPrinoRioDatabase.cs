/*
 * PowerShell cmdlet that checks a PrinoRio database and can repair what the check reports, using
 * integrated-security SQL connections. Execute first reads the schema version and stops if it is
 * below 2.10.0. After the user confirms, it stops the PrinoRio service and runs AuditManager,
 * which passes its messages back through WriteObject. With -Resolve it offers a backup of up to
 * three attempts before calling Resolve. The service is started again in a finally block once the
 * stop step has completed. SqlBuilder is filled at the start of Execute, and every SQL helper here
 * reads it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Management.Automation;
using Telrirex.Services.Management.DatabaseAudit;
using Telrirex.Services.Management.Resources;
namespace Telrirex.Services.Management
{
    /// <summary>
    /// Cmdlet that checks a Jet database for inconsistencies and, with -Resolve, repairs them. It
    /// works only on schema 2.10.0 or later, and only after stopping the PrinoRio service.
    /// </summary>
    [Cmdlet("Audit", "PrinoRioDatabase")]
    public class AuditPrinoRioDatabase : JetPsCmdletBase
    {

        /// <summary>
        ///     Gets/sets the sql server instance on which to audit the Jet database.
        /// </summary>
        [Parameter(Mandatory = true)]
        public string Server { get; set; }

        /// <summary>
        ///     Gets/sets the database to audit.
        /// </summary>
        [Parameter(Mandatory = true)]
        public string Database { get; set; }

        /// <summary>
        ///     Gets/sets if the Cmdlet should attempt to resolve the inconsistencies
        ///     found by the audit.
        /// </summary>
        [Parameter(Mandatory = false)]
        public SwitchParameter Resolve { get; set; }

        /// <summary>
        /// Built at the top of Execute. GetSchemaVersion, BackupDatabase and AuditManager all use
        /// its connection string, so calling them before Execute would dereference null.
        /// </summary>
        private SqlConnectionStringBuilder SqlBuilder { get; set; }

        /// <summary>
        /// Version compares its parts as numbers, field by field. So 2.9.5 is below this value,
        /// while 2.10.0 and 3.0.0 pass.
        /// </summary>
        private Version MiniumAuditableVersion
        {
            get { return new Version(2,10,0); }
        }

        /// <summary>
        /// Upper bound on backup attempts in Execute. After each failed attempt the user is asked
        /// whether to try again.
        /// </summary>
        private int MaxDbBackupRetires
        {
            get
            {
                return 3;
            }
        }


        protected override void Execute()
        {

            // Initialize SqlConnectionStringBuilder
            SqlBuilder = new SqlConnectionStringBuilder()
            {
                DataSource = Server,
                InitialCatalog = Database,
                IntegratedSecurity = true,
                MultipleActiveResultSets = true
            };

            Version dataBaseVersion;
            // A schema below the minimum, or an empty SchemaVersion table (read as 0.0), goes to
            // the else branch. That branch only writes a message and touches no service.
            if (CanAuditDatabase(out dataBaseVersion))
            {
                // Set only after StopService returns. A declined prompt or a failed stop therefore
                // never triggers a restart. It also becomes true when the service was already
                // stopped beforehand, so the finally block starts it in that case too.
                bool serviceWasRunning = false;
                try
                {
                if (ShouldContinue(CmdletResources.AuditConfirmStopJetService, ""))
                {
                    WriteObject(CmdletResources.StoppingJetService);
                    // Waits up to 60 seconds. If the service hasn't stopped by then, WaitForStatus
                    // throws, the audit is skipped and no restart follows.
                    StopService("PrinoRio", TimeSpan.FromMilliseconds(60000));
                    WriteObject(CmdletResources.JetServiceStopped);
                    serviceWasRunning = true;

                    using (var manager = new AuditManager(SqlBuilder.ToString()))
                    {
                        // Audit returns true when it found nothing. Each message it produces
                        // reaches the pipeline through the callback as it arrives.
                        if (manager.Audit(v => WriteObject(v)))
                        {
                            WriteObject(CmdletResources.AuditFoundNoErrors);
                        }
                        else
                        {
                            WriteObject(CmdletResources.AuditFoundErrors);

                            if (Resolve.IsPresent)
                            {
                                if (ShouldContinue(CmdletResources.AuditConfirmResolveMessage, ""))
                                {
                                    // Stays true when the user declines the backup prompt, so
                                    // resolution then goes ahead without a backup.
                                    var backUpSucceeded = true;
                                    var currentRetries = 0;
                                    if (ShouldContinue(CmdletResources.AuditConfirmPreResolveBackupMessage, ""))
                                    {
                                        // Runs at most MaxDbBackupRetires times. Each failure
                                        // raises currentRetries and asks whether to retry, and
                                        // declining ends the loop early.
                                        while (true && currentRetries < MaxDbBackupRetires)
                                        {
                                            try
                                            {
                                                // back up database.
                                                BackupDatabase();
                                                WriteObject(CmdletResources.AuditBackupSuccessful);
                                                backUpSucceeded = true;
                                                break;
                                            }
                                            catch (Exception exe)
                                            {
                                                backUpSucceeded = false;
                                                currentRetries = currentRetries + 1;
                                                WriteObject(string.Format(CmdletResources.AuditBackupUnSuccessful, exe));
                                                if (false == ShouldContinue(CmdletResources.AuditConfirmRetryBackup, ""))
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    // There are three outcomes. A backup that was made or skipped
                                    // leads to Resolve. Three failures give the quit message, and
                                    // a declined retry after fewer failures gives the cancel
                                    // message. Example: failure, retry, failure, decline leaves
                                    // currentRetries at 2, so the cancel message is written.
                                    if (backUpSucceeded)
                                    {
                                        manager.Resolve();
                                        WriteObject(CmdletResources.AuditResolutionComplete);
                                    } 
                                    else if (currentRetries >= MaxDbBackupRetires)
                                    {
                                        WriteObject(CmdletResources.AuditBackupQuit);
                                    } 
                                    else
                                    {
                                        WriteObject(CmdletResources.AuditBackupCanceled);
                                    }
                                }
                                else
                                {
                                    WriteObject(CmdletResources.AuditResolutionCanceled);
                                }
                            }
                            else
                            {
                                WriteObject(CmdletResources.AuditFoundErrorsSkippedResolution);
                            }
                        }
                    }

                    // Written only when the stop prompt was accepted and the audit path finished
                    // without an exception.
                    WriteObject(CmdletResources.AuditComplete);
                }
                }
                finally
                {
                if(serviceWasRunning)
                {
                    WriteObject(CmdletResources.AuditStartingService);
                    // Uses the same 60 second wait as the stop. An exception here replaces any
                    // exception already leaving the try block.
                    StartService("PrinoRio", TimeSpan.FromMilliseconds(60000));
                    WriteObject(CmdletResources.AuditStartedService);
                }
                }
            }
            else
            {
                // CanAuditDatabase always fills dataBaseVersion, so the message shows the version
                // actually read, or 0.0 for an empty table.
                WriteObject(string.Format(CmdletResources.DatabaseIsntAuditable, Database, dataBaseVersion.ToString(), MiniumAuditableVersion.ToString()));
            }
        }

        protected void BackupDatabase()
        {
            // The name joins the database name with local time to the second, so two backups taken
            // in the same second share one name. The relative path is resolved by the SQL Server
            // instance on its own machine, not on the machine running the cmdlet.
            var backupName = $"{Database}-{DateTime.Now:yyyyMMddHHmmss}.bak";
            using (var sqlConnection = new SqlConnection(SqlBuilder.ConnectionString))
            {
                sqlConnection.Open();

                using (var sqlCommand = new SqlCommand())
                {
                    sqlCommand.Connection = sqlConnection;
                    sqlCommand.CommandType = CommandType.Text;

                    // Both values are passed as parameters. BACKUP DATABASE accepts variables for
                    // the database name and the disk target.
                    var databaseParameter = new SqlParameter("@dbname", Database);
                    databaseParameter.SqlDbType = SqlDbType.VarChar;
                    databaseParameter.Direction = ParameterDirection.Input;

                    var backupNameParameter = new SqlParameter("@backupname", backupName);
                    backupNameParameter.SqlDbType = SqlDbType.VarChar;
                    backupNameParameter.Direction = ParameterDirection.Input;

                    sqlCommand.Parameters.Add(databaseParameter);
                    sqlCommand.Parameters.Add(backupNameParameter);

                    sqlCommand.CommandText = "BACKUP DATABASE @dbname TO DISK = @backupname;";
                    sqlCommand.ExecuteNonQuery();
                }
            }
        }

        protected bool CanAuditDatabase(out Version dataBaseVersion)
        {
            dataBaseVersion = GetSchemaVersion();
            // The out value is set before the comparison, so the caller gets it even when this
            // returns false.
            return dataBaseVersion.CompareTo(MiniumAuditableVersion) >= 0;
        }

        protected Version GetSchemaVersion()
        {
            using (var sqlConnection = new SqlConnection(SqlBuilder.ConnectionString))
            {
                sqlConnection.Open();
                using (var sqlCommand = sqlConnection.CreateCommand())
                {
                    sqlCommand.CommandType = CommandType.Text;
                    sqlCommand.CommandText = "SELECT [Major], [Minor], [Revision] FROM [SchemaVersion]";
                    using (var sqlDataReader = sqlCommand.ExecuteReader())
                    {
                        // Only the first row is read. With no rows, control falls through to new
                        // Version(), which is 0.0 and fails the minimum check.
                        if (sqlDataReader.HasRows)
                        {
                            sqlDataReader.Read();

                            var versionString = new System.Text.StringBuilder();

                            // Joins the three integer columns with dots: Major 2, Minor 10,
                            // Revision 3 becomes "2.10.3". Version.Parse stores the third column
                            // as Build, which is the part compared with the minimum's 0. Each
                            // column must hold a non-null int, or GetInt32 throws.
                            for (int i = 0; i < 3; i++)
                            {
                                if (i != 0) versionString.Append('.');

                                versionString.Append(sqlDataReader.GetInt32(i));
                            }

                            return Version.Parse(versionString.ToString());
                        }
                    }
                }
            }
            return new Version();
        }
    }
}
