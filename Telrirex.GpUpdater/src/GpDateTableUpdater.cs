/*
 * Builds and removes the JET_DATE period table in SQL Server databases. DeleteDateTable drops the
 * table from each given database. AddDateTable creates the table only where it is absent, then
 * fills it through one reused parameterized insert with day, week, month, quarter and year rows
 * covering 1900 to 2050. Both methods open their own connection for each database and report what
 * they did by appending LogItem entries to the caller's list. Nothing is logged when there is no
 * table to drop, or when the table to create already exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Telrirex.GpUpdater.Resources;
using Microsoft.Data.SqlClient;

namespace Telrirex.GpUpdater
{
    class GpDateTableUpdater
    {
        #region Fields 

        /// <summary>
        /// Only the Year parts are read: AddRecords loops from 1900 through 2050 inclusive, so 151
        /// years of day, month, quarter and year rows are written.
        /// </summary>
        private static readonly DateTime StartingDate = new DateTime(1900, 1, 1);
        private static readonly DateTime EndingDate = new DateTime(2050, 1, 1);

        /// <summary>
        /// Column names contain spaces, hence the brackets; the placeholders match the five
        /// InsertParameter names below, which AddRecords registers once and reuses for every row.
        /// </summary>
        private const string InsertCommand = "INSERT INTO JET_DATE([Period Type], [Period Start]," +
                                             " [Period End], [Period No], [Period Name])" +
                                             " VALUES(@PeriodType, @PeriodStart, @PeriodEnd," +
                                             " @PeriodNo, @PeriodName);";
        private const string InsertParameterPeriodType = "PeriodType";
        private const string InsertParameterPeriodStart = "PeriodStart";
        private const string InsertParameterPeriodEnd = "PeriodEnd";
        private const string InsertParameterPeriodNo = "PeriodNo";
        private const string InsertParameterPeriodName = "PeriodName";
        private const string DateTableName = "JET_DATE";
        #endregion

        #region Methods 

        /// <summary>
        /// Null or empty connection strings are skipped. For each remaining database, dbo.JET_DATE
        /// is dropped if present and a Warning item is collected; databases without the table add
        /// nothing.
        /// </summary>
        public static void DeleteDateTable(List<LogItem> logItems, params string[] connectionStrings)
        {
            List<LogItem> innerLogItems = new List<LogItem>();
            string resultMessage = string.Empty;
            // Hold the caption and message of the most recent drop, reused below when a single log
            // entry is written instead of a group.
            string logCaption = string.Empty;
            foreach (string connectionString in connectionStrings)
            {
                // If the connection string is empty, then it was not specified by the user
                if (string.IsNullOrEmpty(connectionString))
                    continue;

                // Connect to the database
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    // Open, the schema query and the DROP have no catch here, so an exception
                    // propagates to the caller and later connection strings are not processed.
                    connection.Open();
                    try
                    {
                        // Set the database name
                        var builder = new SqlConnectionStringBuilder(connectionString);

                        // Check to see if the date table exists
                        if (connection.GetSchema("TABLES", new string[] { null, "dbo", DateTableName }).Rows.Count > 0)
                        {
                            // Delete the table
                            SqlCommand command = connection.CreateCommand();
                            command.CommandText = "DROP TABLE JET_DATE;";
                            command.ExecuteNonQuery();

                            // Create Message
                            resultMessage = string.Format(GpUpdaterResources.LogDateTableDeletedMessage,
                                                             DateTableName);
                            // InitialCatalog puts the database name in the caption so entries from
                            // several databases can be told apart.
                            logCaption = string.Format(GpUpdaterResources.LogDeleteDateTableFromDatabaseCaption,
                                                          builder.InitialCatalog);

                            innerLogItems.Add(new LogItem(logCaption, LogItemResult.Warning,
                                                          resultMessage));
                        }
                    }
                    finally
                    {
                        // Make sure the connection is always closed.
                        connection.Close();
                    }
                }
            }
            // If multiple databases then wrap the log statements in one.
            if (connectionStrings.Length > 1 && innerLogItems.Any())
            {
                // The count includes empty strings, so two strings where only the second database
                // had the table still yield a parent item with one child.
                logItems.Add(new LogItem(GpUpdaterResources.LogDeleteDateTableCaption,
                                         innerLogItems));
            }
            else if(innerLogItems.Any())
            {
                // Single-string case: the child list is discarded and the last caption and message
                // are logged directly, which are those of the only deletion.
                logItems.Add(new LogItem(logCaption, LogItemResult.Warning, resultMessage));
            }
        }

        /// <summary>
        /// Changes and logs nothing when dbo already has the table, so callers run DeleteDateTable
        /// first to rebuild it. The Success item is added only after every insert completes; an
        /// exception from any insert propagates and leaves the created table partly filled.
        /// </summary>
        public void AddDateTable(string connectionString, List<LogItem> logItems)
        {
            // Connect to the database
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                try
                {
                    // Check to see if the date table already exists (it should be deleted now)
                    if (!TableExists(connection, DateTableName))
                    {
                        // Add the table
                        AddDateTable(connection);

                        // Add the records using 1900-1-1 -> 2050
                        AddRecords(connection);
                        logItems.Add(new LogItem(GpUpdaterResources.LogAddDateTableCaption,
                            LogItemResult.Success, GpUpdaterResources.LogDateTableAddedMessage));
                    }
                }
                finally
                {
                    // Make sure the connection is always closed.
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// The primary key on Period Type plus Period Start allows one row per type and start date,
        /// which each Add* loop below keeps.
        /// </summary>
        private void AddDateTable(SqlConnection connection)
        {
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = "CREATE TABLE JET_DATE(" +
                                      "[Period Type] NVARCHAR(50), [Period Start] DATETIME, " +
                                      "[Period End] DATETIME, [Period No] INTEGER, [Period Name] " +
                                      "NVARCHAR(50) PRIMARY KEY([Period Type], [Period Start]));";
                command.ExecuteNonQuery();
            }
        }

        private bool TableExists(SqlConnection connection, string table)
        {
            // GetSchema restrictions are catalog, schema and table name; the null catalog leaves
            // that part unrestricted, and only the dbo schema is matched.
            return connection.GetSchema("TABLES", new string[] { null, "dbo", table }).Rows.Count > 0;
        }

        private void AddRecords(SqlConnection connection)
        {
            // Each parameter is declared once with its SQL type, and only its values change per
            // row; every row is its own ExecuteNonQuery call on this connection.
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = InsertCommand;
                command.Parameters.Add(InsertParameterPeriodType, System.Data.SqlDbType.NVarChar);
                command.Parameters.Add(InsertParameterPeriodStart, System.Data.SqlDbType.DateTime);
                command.Parameters.Add(InsertParameterPeriodEnd, System.Data.SqlDbType.DateTime);
                command.Parameters.Add(InsertParameterPeriodNo, System.Data.SqlDbType.Int);
                command.Parameters.Add(InsertParameterPeriodName, System.Data.SqlDbType.NVarChar);

                // Weeks are written once across the whole range because their start dates step
                // continuously across year boundaries; each year then gets 365 or 366 day rows, 12
                // month rows, 4 quarter rows and one year row.
                AddWeeks(command);

                for (int year = StartingDate.Year; year <= EndingDate.Year; year++)
                {
                    AddDays(command, year);
                    AddMonths(command, year);
                    AddQuarters(command, year);
                    AddYear(command, year);
                }
            }
        }

        private void AddDays(SqlCommand command, int year)
        {
            // The upper bound is exclusive, so 2000, a leap year, gives 366 rows and 1900, not a
            // leap year, gives 365.
            for (DateTime day = new DateTime(year, 1, 1); day < new DateTime(year + 1, 1, 1);
                day = day.AddDays(1))
            {
                command.Parameters[InsertParameterPeriodType].Value = "Date";
                command.Parameters[InsertParameterPeriodStart].Value = day;
                command.Parameters[InsertParameterPeriodEnd].Value = day;
                // DayOfWeek numbers Sunday as 0; adding 7 moves it to the end, giving Monday 1
                // through Sunday 7.
                command.Parameters[InsertParameterPeriodNo].Value = (int)(day.DayOfWeek == DayOfWeek.Sunday ? DayOfWeek.Sunday + 7 : day.DayOfWeek);
                // The name follows the thread's CurrentCulture at run time, so the stored names
                // depend on the culture active when the table is built.
                command.Parameters[InsertParameterPeriodName].Value = day.ToString("dddd", Thread.CurrentThread.CurrentCulture);
                command.ExecuteNonQuery();
            }
        }

        private void AddMonths(SqlCommand command, int year)
        {
            for (int month = 1; month <= 12; month++)
            {
                DateTime day = new DateTime(year, month, 1);
                command.Parameters[InsertParameterPeriodType].Value = "Month";
                command.Parameters[InsertParameterPeriodStart].Value = day;
                // Last day of the month: one month forward, then one day back. For February 2000,
                // March 1 minus one day gives February 29.
                command.Parameters[InsertParameterPeriodEnd].Value = day.AddMonths(1).AddDays(-1);
                command.Parameters[InsertParameterPeriodNo].Value = month;
                command.Parameters[InsertParameterPeriodName].Value = day.ToString("MMMM", Thread.CurrentThread.CurrentCulture);
                command.ExecuteNonQuery();
            }
        }

        private void AddWeeks(SqlCommand command)
        {
            int weekNumber = 1;
            // Weeks step seven days from January 1, 1900, while the start is before December 31,
            // 2050, without using StartingDate or EndingDate; each row spans its start day plus
            // six days.
            for (DateTime day = new DateTime(1900, 1, 1); day < new DateTime(2050, 12, 31); day = day.AddDays(7))
            {
                command.Parameters[InsertParameterPeriodType].Value = "Week";
                command.Parameters[InsertParameterPeriodStart].Value = day;
                command.Parameters[InsertParameterPeriodEnd].Value = day.AddDays(6);
                command.Parameters[InsertParameterPeriodNo].Value = weekNumber;
                command.Parameters[InsertParameterPeriodName].Value = weekNumber.ToString();
                command.ExecuteNonQuery();
                // If this week is the last week of the year, then reset the week number;
                // otherwise, increment it.
                if (day.AddDays(7).Year > day.Year)
                    weekNumber = 1;
                else
                    weekNumber++;
            }
        }

        private void AddYear(SqlCommand command, int year)
        {
            // Period No holds the calendar year itself, for example 1999, and the name is the same
            // number as text.
            command.Parameters[InsertParameterPeriodType].Value = "Year";
            command.Parameters[InsertParameterPeriodStart].Value = new DateTime(year, 1, 1);
            command.Parameters[InsertParameterPeriodEnd].Value = new DateTime(year, 12, 31);
            command.Parameters[InsertParameterPeriodNo].Value = year;
            command.Parameters[InsertParameterPeriodName].Value = year.ToString();
            command.ExecuteNonQuery();
        }

        private void AddQuarters(SqlCommand command, int year)
        {
            for (int quarter = 1; quarter <= 4; quarter++)
            {
                command.Parameters[InsertParameterPeriodType].Value = "Quarter";
                command.Parameters[InsertParameterPeriodStart].Value = GetQuarterStartDate(year, quarter);
                command.Parameters[InsertParameterPeriodEnd].Value = GetQuarterEndDate(year, quarter);
                command.Parameters[InsertParameterPeriodNo].Value = quarter;
                command.Parameters[InsertParameterPeriodName].Value = quarter.ToString();
                command.ExecuteNonQuery();
            }
        }

        private DateTime GetQuarterStartDate(int year, int quarter)
        {
            // Quarter q starts in month 3(q-1)+1, giving month 1, 4, 7 or 10; quarter 3 gives July
            // 1.
            return new DateTime(year, ((quarter - 1) * 3) + 1, 1);
        }

        private DateTime GetQuarterEndDate(int year, int quarter)
        {
            // The end is the next quarter's start minus one day: quarter 3 gives October 1 minus
            // one day, September 30. Quarter 4 rolls to the next January 1, then back to December
            // 31.
            DateTime startDate = GetQuarterStartDate(year, quarter);
            startDate = startDate.AddMonths(3);
            return startDate.AddDays(-1);
        }
        #endregion
    }
}
