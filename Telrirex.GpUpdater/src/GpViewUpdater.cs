using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.SqlClient;
using System.Data.Common;
using System.Resources;
using System.Text.RegularExpressions;
using GartaDex;
using Telrirex.GpUpdater.Resources;
using Regex = GartaDex.Regex;

namespace Telrirex.GpUpdater
{
    internal class GpViewUpdater
    {
        /// <summary>
        /// Captures the text between the braces as the comma-separated table list that VerifyTables
        /// checks.
        /// </summary>
        private const string TableListRegex = @"\{(?<Tables>.*)\}";

        private const string TablesGroupName = "Tables";

        /// <summary>
        /// Scripts are split on this literal marker because GO is a client batch separator, not a
        /// T-SQL statement, and cannot be sent through ExecuteNonQuery.
        /// </summary>
        private const string ViewCommandSeparator = @"/*GO*/";

        /// <summary>
        /// Captures the text between a pair of ## markers; MakeSubstitutions splits that text on
        /// spaces and takes the second word as a table name.
        /// </summary>
        private const string AccountSegmentSubstitutionRegex = @"\#\#(?<Placeholder>.*)\#\#";

        private const string PlaceHolderGroupName = "Placeholder";

        /// <summary>
        /// This order decides the order in which views are dropped, loaded and installed; each
        /// name, with spaces turned into underscores, is also the resource key of its script.
        /// </summary>
        private static string[] ViewNames { get; } = new[]
        {
            "Jet Customer Master",
            "Jet Customer Open Application",
            "Jet Customer Open Transactions",
            "Jet Customer Period Balance",
            "Jet Date",
            "Jet Fiscal Period",
            "Jet GL Account",
            "Jet GL Transactions",
            "Jet Item All Locations",
            "Jet Item by Location",
            "Jet Payroll Transactions",
            "Jet Project Accounting",
            "Jet Purchase Detail",
            "Jet Purchase Header",
            "Jet Sales Detail",
            "Jet Sales Header",
            "Jet Vendor Master",
            "Jet Vendor Open Application",
            "Jet Vendor Open Transactions",
            "Jet Vendor Period Balance"
        };

        private const string AccountReplacementRegex = @"/\* \#\#{0}\#\# \*/";

        /// <summary>
        /// Static and set by an instance method, so it is shared by all instances; GetMaxSegments
        /// reads it.
        /// </summary>
        private static string DynamicsDb { get; set; }

        /// <summary>
        /// Null or empty connection strings are skipped. Each database's drops become Warning
        /// entries grouped under a caption naming its InitialCatalog, and a database with no drops
        /// adds nothing.
        /// </summary>
        public static void DeleteJetViews(List<LogItem> logItems, params string[] connectionStrings)
        {
            string dateTable = string.Empty;
            var dbLogItems = new List<LogItem>();
            var logCategoryItems = new List<LogItem>();
            foreach (string connectionString in connectionStrings)
            {
                if (string.IsNullOrEmpty(connectionString))
                {
                    continue;
                }

                logCategoryItems = new List<LogItem>();
                var connection = new SqlConnection(connectionString);
                connection.Open();
                try
                {
                    foreach (string viewName in ViewNames)
                    {
                        // The restrictions are catalog, schema and name, so this looks up the view
                        // by name in dbo of the connected database.
                        if (connection.GetSchema("VIEWS", new[] { null, "dbo", viewName }).Rows.Count > 0)
                        {
                            DbCommand command = connection.CreateCommand();
                            command.CommandText = "DROP VIEW [" + viewName + "];";

                            command.ExecuteNonQuery();
                            logCategoryItems.Add(new LogItem(string.Format(GpUpdaterResources.LogDeleteViewCaption, viewName), LogItemResult.Warning, string.Format(GpUpdaterResources.LogViewDeletedMessage, viewName)));
                        }
                    }
                }
                finally
                {
                    connection.Close();
                }

                var databaseName = new SqlConnectionStringBuilder(connectionString).InitialCatalog;
                dateTable = string.Format(GpUpdaterResources.LogDeleteDateTableFromDatabaseCaption, databaseName);
                if (logCategoryItems.Any())
                {
                    dbLogItems.Add(new LogItem(dateTable, logCategoryItems));
                }
            }
            // Two or more databases with drops are nested under one outer entry, exactly one is
            // added on its own without a wrapper, and none adds nothing.
            if (dbLogItems.Count > 1)
            {
                logItems.Add(new LogItem(GpUpdaterResources.LogDeleteViewsCaption, dbLogItems));
            }
            else if (dbLogItems.Any())
            {
                logItems.Add(dbLogItems[0]);
            }
        }

        /// <summary>
        /// Each view gets its own LogItem: missing tables give a Warning, and any exception gives a
        /// Failure with its message. The loop then continues, so one bad script does not stop the
        /// rest. An error while opening the connection is not caught here.
        /// </summary>
        public void AddViews(string connectionString, string dynamicsDb, List<LogItem> logItems)
        {
            DynamicsDb = dynamicsDb;
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                try
                {
                    // One command is reused for every statement of every view; AddView only
                    // replaces its CommandText.
                    using (var command = connection.CreateCommand())
                    {
                        foreach (var viewPair in GetViews())
                        {
                            LogItem logItem = new LogItem(string.Format(GpUpdaterResources.LogInstallViewCaption, viewPair.Key));
                            try
                            {
                                if (VerifyTables(viewPair.Value, connection))
                                {
                                    AddView(viewPair.Value, connection, command);
                                    logItem.SetResult(LogItemResult.Success, string.Format(GpUpdaterResources.LogViewInstalledMessage, viewPair.Key));
                                }
                                else
                                {
                                    logItem.SetResult(LogItemResult.Warning, "Required tables are missing; the view was not installed.");
                                }
                            }
                            catch (Exception exception)
                            {
                                logItem.SetResult(LogItemResult.Failure, exception.Message);
                            }

                            logItems.Add(logItem);
                        }
                    }
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        private void AddView(string view, SqlConnection connection, SqlCommand command)
        {
            // If any listed table is missing, the view is skipped with no error.
            if (VerifyTables(view, connection))
            {
                // Empty pieces, such as the one after a trailing marker, are dropped so no blank
                // command is executed.
                var viewCommands = view.Split(new[] { ViewCommandSeparator }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string viewCommand in viewCommands)
                {
                    command.CommandText = MakeSubstitutions(viewCommand, connection);
                    command.ExecuteNonQuery();
                }
            }
        }

        private KeyValuePair<string, string>[] GetViews()
        {
            var views = new List<KeyValuePair<string, string>>();
            foreach (string viewName in ViewNames)
            {
                // A resource that is missing or is not a byte array is skipped, so that view is
                // neither installed nor logged.
                if (JetViews.ResourceManager.GetObject(viewName.Replace(' ', '_')) is byte[] viewResourceBytes)
                {
                    using (var reader = new StreamReader(new MemoryStream(viewResourceBytes)))
                        views.Add(new KeyValuePair<string, string>(viewName, reader.ReadToEnd()));
                }
            }

            return views.ToArray();
        }

        private bool VerifyTables(string view, SqlConnection connection)
        {
            var match = Regex.Match(view, TableListRegex);
            // Names are not trimmed, so the list must have no spaces after its commas; the first
            // missing table ends the check with false.
            var tables = match.Groups[TablesGroupName].Value.Split(',');
            foreach (string table in tables)
            {
                if (connection.GetSchema("TABLES", new[] { null, "dbo", table }).Rows.Count == 0)
                {
                    return false;
                }
            }

            return true;
        }

        private string MakeSubstitutions(string viewCommand, SqlConnection connection)
        {
            var matches = Regex.Matches(viewCommand, AccountSegmentSubstitutionRegex);
            foreach (Match match in matches)
            {
                // A two-word placeholder such as A T sets appendDescriptions, which adds both
                // segment columns and their descriptions, while a third word turns descriptions
                // off. With fewer than two words, parameters[1] throws, and AddViews logs that as
                // a Failure.
                string[] parameters = match.Groups[PlaceHolderGroupName].Value.Split(' ');
                string table = parameters[1];
                bool appendDescriptions = parameters.Length < 3;
                StringBuilder segments = new StringBuilder();
                int maxSegments = GetMaxSegments(connection);
                AppendSegments(segments, table, maxSegments, appendDescriptions);
                if (appendDescriptions)
                {
                    AppendSegmentDescriptions(segments, table, maxSegments);
                }

                viewCommand = Regex.Replace(viewCommand, string.Format(AccountReplacementRegex, match.Value.Trim('#')), segments.ToString());
            }

            return viewCommand;
        }

        /// <summary>
        /// With maxSegments 2, table T and descriptions on, this appends T.ACTNUMBR_1 as [Segment
        /// 1], T.ACTNUMBR_2 as [Segment 2], and with descriptions off it appends T.ACTNUMBR_1,
        /// T.ACTNUMBR_2, so every entry, the last included, ends in a comma and a space.
        /// </summary>
        private void AppendSegments(StringBuilder segments, string table, int maxSegments, bool appendDescriptions)
        {
            for (int i = 1; i <= maxSegments; i++)
            {
                segments.Append(table).Append(".ACTNUMBR_").Append(i);
                if (appendDescriptions)
                {
                    segments.Append(" as [Segment ").Append(i).Append("], ");
                }
                else
                {
                    segments.Append(", ");
                }
            }
        }

        /// <summary>
        /// Each segment gets a correlated subquery on GL40200 keyed by segment number and the row's
        /// segment value; for i = 1 and table T this gives (SELECT DSCRIPTN FROM GL40200 WHERE
        /// SGMTNUMB = 1 AND SGMNTID = T.ACTNUMBR_1) as [Segment 1 Description], .
        /// </summary>
        private void AppendSegmentDescriptions(StringBuilder segments, string table, int maxSegments)
        {
            for (int i = 1; i <= maxSegments; i++)
            {
                segments.Append("(SELECT ")
                        .Append("DSCRIPTN")
                        .Append(" FROM GL40200 WHERE SGMTNUMB = ")
                        .Append(i)
                        .Append(" AND SGMNTID = ")
                        .Append(table).Append(".ACTNUMBR_").Append(i)
                        .Append(")");

                segments.Append(" as [Segment ").Append(i).Append(" Description]");
                segments.Append(", ");
            }
        }

        /// <summary>
        /// Switches the connection to DynamicsDb to read MXNUMSEG from SY003001, then switches back
        /// so later statements run in the original database. With no row, ExecuteScalar returns
        /// null, Convert.ToInt32 turns that into 0, and no segment columns are generated.
        /// </summary>
        private int GetMaxSegments(SqlConnection connection)
        {
            string originalDb = connection.Database;
            connection.ChangeDatabase(DynamicsDb);
            int maxSegments;
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT MXNUMSEG FROM SY003001";
                var result = command.ExecuteScalar();
                maxSegments = Convert.ToInt32(result);

                connection.ChangeDatabase(originalDb);
            }

            return maxSegments;
        }
    }
}
