/*
 * Provides a GP-specific SQL data source base and a nested per-company data source that answers
 * schema lookups by querying the database. The base keeps a current company value for each managed
 * thread, plus a string-keyed filter cache for derived types. GpCompany builds a
 * GpDataSourceSchema and subscribes to its six "Requested" events in the constructor, so the first
 * read of a lazy schema value runs the matching handler here. Each handler opens the connection
 * only if it was closed, runs its queries under impersonation, fills the event args, and closes
 * again only if it opened. LoadForeignKeys reads JET_FKEYS in two steps: the distinct key names
 * for a table first, then the rows for each key, which become one TableLink per key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;
using Microsoft.Data.SqlClient;

namespace Telrirex.Data.Ado
{
    internal abstract class GpDataSourceBase : SqlDataSource
    {
        #region GpDataSourceBase ...

        protected GpDataSourceBase(Telrirex.Data.Shared.Ado.GpDataSourceInfoBase info)
            : base(info)
        {
            // Nothing to do in construction specific to GpDataSourceBase
        }

        public override DataSourceSchema Schema
        {
            get { return AdoSchema; }
        }

        /// <summary>
        /// Keyed by ManagedThreadId, so each thread sees only the company it set itself; a thread
        /// that never set one gets an empty string instead of null.
        /// </summary>
        public override string CurrentCompany
        {
            get
            {
                string company;
                if (!CurrentCompanyByThread.TryGetValue(Thread.CurrentThread.ManagedThreadId, out company))
                    return string.Empty;
                return company;
            }
            // Writes only the calling thread's entry and replaces any earlier value for that
            // thread.
            protected set { CurrentCompanyByThread[Thread.CurrentThread.ManagedThreadId] = value; }
        }

        /// <summary>
        /// Protected so derived data sources can keep a list of string name/value pairs under each
        /// string key.
        /// </summary>
        protected Dictionary<string, List<KeyValuePair<string, string>>> CompanyFilterCache { get; } = new Dictionary<string, List<KeyValuePair<string, string>>>();
        /// <summary>
        /// Backing store for CurrentCompany, keyed by managed thread id.
        /// </summary>
        private GartaDex.LargeDictionary<int, string> CurrentCompanyByThread { get; } = new GartaDex.LargeDictionary<int, string>();


        #endregion

        /// <summary>
        /// Exposes relevant functionality for companies.
        /// </summary>
        protected class GpCompany : SqlDataSource
        {
            #region GpCompany ...

            /// <summary>
            /// Passes the info's CaseSensitiveSchema and UseNoLockHint flags to the new schema,
            /// then wires each lazy schema value to a handler here, so this company's connection
            /// supplies accounts, years and budgets on first use.
            /// </summary>
            public GpCompany(Telrirex.Data.Shared.Ado.AdoDataSourceInfo info, string dataSourceName)
                : base(info, new GpDataSourceSchema((bool)info.CaseSensitiveSchema, (bool)info.UseNoLockHint))
            {
                // Kept for NewRecordKey, which puts it first in every record key this company
                // creates.
                DataSourceName = dataSourceName;
                GpSchema.AccountsRequested += GpSchema_AccountsRequested;
                GpSchema.FirstOpenYearRequested += GpSchema_FirstOpenYearRequested;
                GpSchema.CurrentBudgetIdsRequested += GpSchema_CurrentBudgetIdsRequested;
                GpSchema.BudgetsRequested += GpSchema_BudgetsRequested;
                GpSchema.CurrentYearRequested += GpSchema_CurrentYearRequested;
                GpSchema.FiscalYearsRequested += GpSchema_FiscalYearsRequested;
            }

            public GpDataSourceSchema GpSchema
            {
                // The cast holds because the constructor hands a GpDataSourceSchema to the base
                // class.
                get { return (GpDataSourceSchema)Schema; }
            }

            protected override Telrirex.Data.Shared.RecordKey NewRecordKey(string table)
            {
                // Record keys combine the data source name, this company's Info.Name and the table
                // name.
                return new Telrirex.Data.Shared.RecordKey(DataSourceName, Info.Name, table);
            }

            #endregion

            #region TableLinkProvider ...

            private string DataSourceName { get; set; }

            /// <summary>
            /// This is an iterator, so nothing runs until enumeration starts, and the connection
            /// and impersonation stay open until enumeration ends or the enumerator is disposed.
            /// For a table with keys K1 and K2, it yields at most two links, and only for keys that
            /// return rows.
            /// </summary>
            protected override IEnumerator<Telrirex.Data.Shared.TableLink> LoadForeignKeys(AdoTableInfo table)
            {
                using (Impersonator.Impersonate())
                {
                    using (DbConnection connection = CreateConnection())
                    {
                        connection.Open();
                        using (DbCommand command = connection.CreateCommand())
                        {
                            // Column names are formatted through AdoSchema so they use the same
                            // quoting and case rules as the other generated SQL.
                            AdoTableInfo gpfkeys = (AdoTableInfo)AdoSchema.Tables["JET_FKEYS"];
                            FieldInfo tableNameField = gpfkeys.Fields["Table Name"];
                            FieldInfo keyNameField = gpfkeys.Fields["Key Name"];
                            string tableNameFieldString = AdoSchema.FormatField(tableNameField);
                            string keyNameFieldString = AdoSchema.FormatField(keyNameField);
                            // GetKeys leaves its @TableName parameter on the shared command, so
                            // the loop below clears the parameters before it adds its own.
                            List<string> keys = GetKeys(table, command, tableNameFieldString, keyNameFieldString);
                            foreach (string key in keys)
                            {
                                // Without this, parameters from GetKeys or from the previous key
                                // would still be on the command when the same names are added
                                // again.
                                command.Parameters.Clear();
                                // SELECT * is read by ordinal below (2, 3 and 4), so the meaning
                                // of each value depends on the JET_FKEYS column order.
                                command.CommandText = string.Format("SELECT * FROM JET_FKEYS WHERE {0} = @TableName AND {1} = @KeyName", tableNameFieldString, keyNameFieldString);
                                command.Parameters.Add(new SqlParameter("@TableName", table.Name));
                                command.Parameters.Add(new SqlParameter("@KeyName", key));
                                using (DbDataReader reader = command.ExecuteReader())
                                {
                                    //find the foreign key table
                                    if (reader.Read())
                                    {
                                        // The first row gives the foreign table and the first
                                        // field pair, which go into the TableLink constructor.
                                        string fieldName1 = reader.GetString(2);
                                        string foreignKeyTableName = reader.GetString(3);
                                        string fieldName2 = reader.GetString(4);

                                        Telrirex.Data.Shared.TableLink tableLink = new Telrirex.Data.Shared.TableLink(table.Name, foreignKeyTableName, fieldName1, fieldName2);

                                        // Each later row adds one more FieldLink pair, so a
                                        // three-column key gives the first pair plus two added
                                        // links. Column 3 is not read again, so every row is taken
                                        // to name the same foreign table.
                                        while (reader.Read())
                                        {
                                            fieldName1 = reader.GetString(2);
                                            fieldName2 = reader.GetString(4);
                                            tableLink.FieldLinks.Add(new Telrirex.Data.Shared.FieldLink(fieldName1, fieldName2));
                                        }

                                        // A key whose query returns no rows yields nothing.
                                        yield return tableLink;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            #endregion

            #region GpDataSourceSchema Event Handlers ...

            /// <summary>
            /// Opens only when the source was closed and closes in finally only in that case, so a
            /// caller's open connection stays open. Each row becomes a GpAccount keyed by its
            /// account number.
            /// </summary>
            private void GpSchema_AccountsRequested(object sender, ItemsRequestedEventArgs<GpAccountDictionary> e)
            {
                var preOpenState = State;
                try
                {
                    if (preOpenState == DataSourceState.Closed) Open();
                    using (Impersonator.Impersonate())
                    {
                        using (IDbCommand command = CreateCommand())
                        {
                            command.CommandText = GpGLSqlQuery.BuildAllAccountsQuery(GpSchema);
                            using (IDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    string accountNumber = Convert.ToString(reader.GetValue(0));
                                    // A direct cast rather than Convert, so this column must hold
                                    // a boxed int or the read throws InvalidCastException.
                                    int accountMask = (int)reader.GetValue(1);
                                    // Only a value that converts to 1 marks a posting account; for
                                    // example, 0 or 2 both give false.
                                    bool postingAccount = Convert.ToInt32(reader.GetValue(2)) == 1;
                                    string accountDescription = Convert.ToString(reader.GetValue(3));

                                    GpAccount account = new GpAccount(accountNumber, accountMask, accountDescription, postingAccount);

                                    e.Items.Add(new KeyValuePair<string, GpAccount>(accountNumber, account));
                                }
                            }
                        }
                    }

                    // Sorted once, after every row has been added, instead of on each insert.
                    e.Items.SortedAccountIndexes.Sort();
                }
                finally
                {
                    if (preOpenState == DataSourceState.Closed) Close();
                }
            }

            /// <summary>
            /// ExecuteScalar returns null when there are no rows, and Convert.ToInt16(null) gives
            /// 0, so an empty result sets Year to 0. A value outside the short range throws
            /// OverflowException.
            /// </summary>
            private void GpSchema_FirstOpenYearRequested(object sender, YearRequestedEventArgs e)
            {
                var preOpenState = State;
                try
                {
                    if (preOpenState == DataSourceState.Closed) Open();
                    using (Impersonator.Impersonate())
                    {
                        using (IDbCommand command = CreateCommand())
                        {
                            command.CommandText = GpGLSqlQuery.BuildFirstOpenYearQuery(GpSchema);
                            e.Year = Convert.ToInt16(command.ExecuteScalar());
                        }
                    }
                }
                finally
                {
                    if (preOpenState == DataSourceState.Closed) Close();
                }
            }

            /// <summary>
            /// Adds column 0 of each row as a budget id, in reader order.
            /// </summary>
            private void GpSchema_CurrentBudgetIdsRequested(object sender, ItemsRequestedEventArgs<GartaDex.StringCollection> e)
            {
                var preOpenState = State;
                try
                {
                    if (preOpenState == DataSourceState.Closed) Open();
                    using (Impersonator.Impersonate())
                    {
                        using (IDbCommand command = CreateCommand())
                        {
                            command.CommandText = GpGLBudgetQuery.BuildCurrentBudgetIdsQuery(GpSchema);
                            using (IDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    string budgetId = Convert.ToString(reader.GetValue(0));
                                    e.Items.Add(budgetId);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    if (preOpenState == DataSourceState.Closed) Close();
                }
            }

            /// <summary>
            /// Each row supplies the budget id, description and year, in that column order.
            /// </summary>
            private void GpSchema_BudgetsRequested(object sender, ItemsRequestedEventArgs<GpBudgetCollection> e)
            {
                var preOpenState = State;
                try
                {
                    if (preOpenState == DataSourceState.Closed) Open();
                    using (Impersonator.Impersonate())
                    {
                        using (IDbCommand command = CreateCommand())
                        {
                            command.CommandText = GpGLBudgetQuery.BuildBudgetsQuery(GpSchema);
                            using (IDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    string budgetId = Convert.ToString(reader.GetValue(0));
                                    string description = Convert.ToString(reader.GetValue(1));
                                    int year = Convert.ToInt32(reader.GetValue(2));
                                    e.Items.Add(new GpBudget(budgetId) { Description = description, Year = year });
                                }
                            }
                        }
                    }
                }
                finally
                {
                    if (preOpenState == DataSourceState.Closed) Close();
                }
            }

            /// <summary>
            /// Follows the same open, scalar and Int16 conversion steps as the first open year
            /// handler, using the current year query.
            /// </summary>
            private void GpSchema_CurrentYearRequested(object sender, YearRequestedEventArgs e)
            {
                var preOpenState = State;
                try
                {
                    if (preOpenState == DataSourceState.Closed) Open();
                    using (Impersonator.Impersonate())
                    {
                        using (IDbCommand command = CreateCommand())
                        {
                            command.CommandText = GpGLSqlQuery.BuildCurrentYearQuery(GpSchema);
                            e.Year = Convert.ToInt16(command.ExecuteScalar());
                        }
                    }
                }
                finally
                {
                    if (preOpenState == DataSourceState.Closed) Close();
                }
            }

            /// <summary>
            /// Opening must come before GetFiscalYears, because that method uses the connection
            /// without opening it. All years are read into a list first, so their reader is closed
            /// before the per-year period queries reuse the connection.
            /// </summary>
            private void GpSchema_FiscalYearsRequested(object sender, ItemsRequestedEventArgs<GpYearDefinitionCollection> e)
            {
                var preOpenState = State;
                try
                {
                    if (preOpenState == DataSourceState.Closed) Open();
                    GpYearDefinitionCollection yearDefs = GetFiscalYears();
                    using (Impersonator.Impersonate())
                    {
                        using (IDbCommand command = CreateCommand())
                        {
                            foreach (GpYearDefinition yearDef in yearDefs)
                            {
                                // The same command is reused, with its text replaced for each
                                // year.
                                command.CommandText = GpGLSqlQuery.BuildPeriodsQuery(GpSchema, yearDef.Year);
                                using (IDataReader reader = command.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        // The value is converted through Int16 before being
                                        // widened to int, so a period number above 32767 throws.
                                        int number = Convert.ToInt16(reader.GetValue(0));
                                        DateTime startDate = Convert.ToDateTime(reader.GetValue(1));
                                        DateTime endDate = Convert.ToDateTime(reader.GetValue(2));
                                        yearDef.Periods.Add(new GpPeriodDefinition(number, startDate, endDate));
                                    }
                                }
                                // A year is added only after its periods are filled, so handlers
                                // see complete definitions.
                                e.Items.Add(yearDef);
                            }
                        }
                    }
                }
                finally
                {
                    if (preOpenState == DataSourceState.Closed) Close();
                }
            }

            #endregion

            #region Query Methods ...

            /// <summary>
            /// Needs an open connection from the caller. Reads the year, start date and end date
            /// from each row, in that column order.
            /// </summary>
            private GpYearDefinitionCollection GetFiscalYears()
            {
                GpYearDefinitionCollection yearDefs = new GpYearDefinitionCollection();
                using (Impersonator.Impersonate())
                {
                    using (IDbCommand command = CreateCommand())
                    {
                        command.CommandText = GpGLSqlQuery.BuildAllYearsQuery(GpSchema);
                        using (IDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                int year = Convert.ToInt16(reader.GetValue(0));
                                DateTime startDate = Convert.ToDateTime(reader.GetValue(1));
                                DateTime endDate = Convert.ToDateTime(reader.GetValue(2));
                                yearDefs.Add(new GpYearDefinition(year, startDate, endDate));
                            }
                        }
                    }
                }
                return yearDefs;
            }

            private List<string> GetKeys(AdoTableInfo table, DbCommand command, string tableNameField, string keyNameField)
            {
                command.CommandText = string.Format("SELECT DISTINCT {0} FROM JET_FKEYS WHERE {1} = @TableName", keyNameField, tableNameField);
                command.Parameters.Add(new SqlParameter("@TableName", table.Name));
                List<string> keys = new List<string>();
                using (DbDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        keys.Add(dr.GetString(0));
                    }
                }
                return keys;
            }

            #endregion

        }
    }
}
