/*
 * Creates, inspects, drops and fills three mapping tables in a SQL Server database (JETTMAP,
 * JETFMAP and the table named by JetFriendlyPhysicalGroup.Id), and records every step as LogItem
 * entries for the caller. An instance holds one SqlConnection, and OpenConnection copies
 * ConnectionString into it each time it opens from Closed, so SetCompany redirects later work. The
 * usual order is AddFriendlyNameTables first, then AddGroupFriendlyNames, AddTableFriendlyNames
 * and AddFieldFriendlyNames; each of these three throws if its target table is missing. Row data
 * comes from a GpApplication that is created on first use, shared by later calls and disposed with
 * the updater. The static DeleteFriendlyNameTables and TechnicalNamesExists work on connections
 * the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Telrirex.Data;
using static Telrirex.Data.Ado.FriendlyNameTables;
using GartaDex;
using Microsoft.Data.SqlClient;

namespace Telrirex.GpUpdater
{
    /// <summary>
    /// Owns a SqlConnection and possibly a GpApplication, so it must be disposed; the finalizer
    /// only marks the object disposed.
    /// </summary>
    class GpFriendlyNamesUpdater : IDisposable
    {
        /// <summary>
        /// Created once in the constructor and reused for the object's whole life; only its
        /// connection string changes, and only while it is closed.
        /// </summary>
        SqlConnection Connection { get; }
        bool Disposed { get; set; }
        /// <summary>
        /// Null until AddTableFriendlyNames or AddFieldFriendlyNames first needs it; disposed and
        /// cleared in Dispose.
        /// </summary>
        GpApplication GpApplication { get; set; }

        /// <summary>
        /// A new value takes effect only the next time OpenConnection finds the connection Closed;
        /// an already open connection keeps its current target.
        /// </summary>
        public string ConnectionString { get; set; }

        public GpFriendlyNamesUpdater(string connectionString)
        {
            ConnectionString = connectionString;
            Connection = new SqlConnection(ConnectionString);
        }

        /// <summary>
        /// Each non-empty connection string gets its own connection, and the three mapping tables
        /// are dropped where they exist; null or empty entries are skipped. If more than one
        /// database produced drop entries, they are nested under one shared caption. If only one
        /// did, its entries go under that database's caption. If no table was dropped anywhere,
        /// nothing is logged.
        /// </summary>
        public static void DeleteFriendlyNameTables(List<LogItem> logItems, params string[] connectionStrings)
        {
            var propertyTitle = string.Empty;
            var results = new List<LogItem>();
            var nestedResults = new List<LogItem>();

            foreach (var connectionString in connectionStrings)
            {
                if (string.IsNullOrEmpty(connectionString)) continue;

                // Opened here rather than through OpenConnection, so the instance connection is
                // not involved and the method can be static.
                var connection = new SqlConnection(connectionString);
                connection.Open();
                try
                {
                    DropTable(connection, JetFriendlyPhysicalGroup.Id, nestedResults);
                    DropTable(connection, JetTableMap.Id, nestedResults);
                    DropTable(connection, JetFieldMap.Id, nestedResults);
                }
                finally
                {
                    connection.Close();
                }
                // Caption that names the database the tables were dropped from.
                propertyTitle = string.Format(Resources.GpUpdaterResources.LogDeleteFriendlyNameTablesFromDatabaseCaption, connection.Database);

                if (nestedResults.Count > 0)
                {
                    results.Add(new LogItem(propertyTitle, nestedResults));
                }
            }
            // Example: two connection strings that each drop tables give two entries in results,
            // so one parent item wraps both; a single database gives one entry and goes to the
            // branch below.
            if (results.Count > 1)
            {
                logItems.Add(new LogItem(Resources.GpUpdaterResources.LogDeleteFriendlyNameTablesCaption, results));
            }
            else if (results.Any())
            {
                logItems.Add(new LogItem(propertyTitle, nestedResults));
            }
        }

        /// <summary>
        /// Returns true only when both JETTMAP and JETFMAP exist and each has its expected column.
        /// A connection that arrives closed is opened for the check and closed again, and one that
        /// arrives open is left open.
        /// </summary>
        public static bool TechnicalNamesExists(SqlConnection connection)
        {
            var stateBefore = connection.State;

            if (stateBefore == ConnectionState.Closed)
            {
                connection.Open();
            }

            try
            {
                var existsOnTableMap = TechnicalNameExistsOnTableMap(connection);
                var existsOnFieldMap = TechnicalNameExistsOnFieldMap(connection);
                // The non-short-circuit & runs both checks even when the first one fails.
                return existsOnTableMap & existsOnFieldMap;
            }
            finally
            {
                if (stateBefore == ConnectionState.Closed)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Looks for JETFMAP in the dbo schema, then reads only its column metadata (SchemaOnly
        /// fetches no rows). The column at index 4 must be named FTN, ignoring case, which matches
        /// the order FPG, TPN, FFN, FPN, FTN used by CreateFieldMapTable. Returns false if the
        /// table is missing or has fewer than five columns.
        /// </summary>
        static bool TechnicalNameExistsOnFieldMap(SqlConnection connection)
        {
            if (connection.GetSchema("TABLES", new[] { null, "dbo", "JETFMAP" }).Rows.Count > 0)
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT * FROM JETFMAP";
                    using (var reader = command.ExecuteReader(CommandBehavior.SchemaOnly))
                    {
                        const int technicalNameColumnIndex = 4;
                        // The FieldCount test runs first so that GetName is never asked for an
                        // index past the last column.
                        return reader.FieldCount >= 5 && string.Compare("FTN", reader.GetName(technicalNameColumnIndex), StringComparison.OrdinalIgnoreCase) == 0;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same test as the one for JETFMAP, but on JETTMAP: index 3 must be TTN, following the
        /// order FPG, TFN, TPN, TTN from CreateTableMapTable.
        /// </summary>
        static bool TechnicalNameExistsOnTableMap(SqlConnection connection)
        {
            if (connection.GetSchema("TABLES", new[] {null, "dbo", "JETTMAP"}).Rows.Count > 0)
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT * FROM JETTMAP";
                    using (var reader = command.ExecuteReader(CommandBehavior.SchemaOnly))
                    {
                        const int technicalNameColumnIndex = 3;
                        return reader.FieldCount >= 4 && string.Compare("TTN", reader.GetName(technicalNameColumnIndex), StringComparison.OrdinalIgnoreCase) == 0;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Drops the table only if it exists in dbo and adds one Warning entry for each drop. A
        /// missing table adds nothing, so the caller can read an empty list as "nothing was
        /// deleted".
        /// </summary>
        static void DropTable(SqlConnection connection, string tableName, List<LogItem> logItems)
        {
            if (connection.GetSchema("TABLES", new[] { null, "dbo", tableName }).Rows.Count > 0)
            {
                var command = connection.CreateCommand();
                command.CommandText = "DROP TABLE " + tableName + ";";
                command.ExecuteNonQuery();

                var propertyTitle = string.Format(Resources.GpUpdaterResources.LogDeleteFriendlyNameTableCaption, tableName);
                var message = string.Format(Resources.GpUpdaterResources.LogFriendlyNameTableDeletedMessage, tableName);

                logItems.Add(new LogItem(propertyTitle, LogItemResult.Warning, message));
            }
        }

        /// <summary>
        /// Creates the group table, then the table map, then the field map, and nests their results
        /// under one caption. Each helper skips a table that already exists. The two map helpers
        /// can also rebuild every table when an existing one lacks its expected column.
        /// </summary>
        public void AddFriendlyNameTables(List<LogItem> logItems)
        {
            var nestedResults = new List<LogItem>();

            OpenConnection();

            AddGroupTable(nestedResults);
            AddTableMapTable(nestedResults);
            AddFieldMapTable(nestedResults);

            CloseConnection();

            logItems.Add(new LogItem(Resources.GpUpdaterResources.LogAddFriendlyNameTablesCaption, nestedResults));
        }

        /// <summary>
        /// Adds a single row with FPG 0 for the group name. IF NOT EXISTS makes repeated calls
        /// harmless. If the table is missing, the item is marked Failure and the exception is
        /// thrown before the item reaches logItems.
        /// </summary>
        public void AddGroupFriendlyNames(List<LogItem> logItems)
        {
            var logItem = new LogItem(Resources.GpUpdaterResources.LogAddFriendlyNameGroupCaption);
            var groupName = "Great Plains";
            if (FriendlyNameTableExists(Tables.GroupTable))
            {
                OpenConnection();
                try
                {
                    using (var command = Connection.CreateCommand())
                    {
                        // Group id 0 matches the value written into the FPG column of every row
                        // that InsertTableRecords and InsertFieldRecords add.
                        command.CommandText = string.Format("IF NOT EXISTS(SELECT * FROM {0} WHERE {1} = '0' AND {2} = '{3}') INSERT INTO {0} ({1}, {2}) VALUES('0', '{3}');",
                                                            JetFriendlyPhysicalGroup.Id, "FPG", "JETNAME", groupName);
                        command.ExecuteNonQuery();
                    }
                    logItem.SetResult(LogItemResult.Success, string.Format(Resources.GpUpdaterResources.LogFriendlyNameGroupAddedMessage, groupName));
                }
                finally
                {
                    CloseConnection();
                }
            }
            else
            {
                logItem.SetResult(LogItemResult.Failure, string.Format(Resources.GpUpdaterResources.LogFriendlyNameGroupTableDoesNotExistMessage, JetFriendlyPhysicalGroup.Id));
                throw new InvalidOperationException("The JETFPG table must exist in the database prior to calling AddGroupFriendlyNames.");
            }

            logItems.Add(logItem);
        }

        /// <summary>
        /// Requires JETTMAP to exist, then fills it from GpApplication.GetTables. Success is
        /// recorded only if InsertTableRecords returns without throwing.
        /// </summary>
        public void AddTableFriendlyNames(List<LogItem> logItems)
        {
            var logItem = new LogItem(Resources.GpUpdaterResources.LogAddTableFriendlyNamesCaption);
            if (FriendlyNameTableExists(Tables.TableMapTable))
            {
                OpenConnection();
                try
                {
                    if (GpApplication == null)
                    {
                        GpApplication = new GpApplication();
                    }
                    // InsertTableRecords closes the connection in its own finally block, so the
                    // CloseConnection below usually finds it already closed and does nothing.
                    InsertTableRecords();
                    logItem.SetResult(LogItemResult.Success, Resources.GpUpdaterResources.LogTableFriendlyNamesAddedMessage);
                }
                finally
                {
                    CloseConnection();
                }
            }
            else
            {
                logItem.SetResult(LogItemResult.Failure, string.Format(Resources.GpUpdaterResources.LogTableMapTableDoesNotExistMessage, JetTableMap.Id));
                throw new InvalidOperationException("The JETTMAP table must exist in the database prior to calling AddTableFriendlyNames.");
            }

            logItems.Add(logItem);
        }

        /// <summary>
        /// The JETFMAP version of AddTableFriendlyNames. It requires the table and fills it through
        /// InsertFieldRecords.
        /// </summary>
        public void AddFieldFriendlyNames(List<LogItem> logItems)
        {
            var logItem = new LogItem(Resources.GpUpdaterResources.LogAddFieldFriendlyNamesCaption);
            if (FriendlyNameTableExists(Tables.FieldMapTable))
            {
                OpenConnection();
                try
                {
                    if (GpApplication == null)
                    {
                        GpApplication = new GpApplication();
                    }
                    InsertFieldRecords();
                    logItem.SetResult(LogItemResult.Success, Resources.GpUpdaterResources.LogFieldFriendlyNamesAddedMessage);
                }
                finally
                {
                    CloseConnection();
                }
            }
            else
            {
                logItem.SetResult(LogItemResult.Failure, string.Format(Resources.GpUpdaterResources.LogFieldMapTableDoesNotExistMessage, JetFieldMap.Id));
                throw new InvalidOperationException("The JETFMAP table must exist in the database prior to calling AddFieldFriendlyNames.");
            }

            logItems.Add(logItem);
        }

        /// <summary>
        /// Opens the connection if needed and leaves it open. It checks the dbo schema, using the
        /// enum value's description as the table name.
        /// </summary>
        public bool FriendlyNameTableExists(Tables table)
        {
            OpenConnection();
            return Connection.GetSchema("TABLES", new[] { null, "dbo", EnumUtility.GetDescriptionFromValue(table) }).Rows.Count > 0;
        }

        /// <summary>
        /// Sets the company/database and password by setting the <see cref="ConnectionString"/> property
        /// </summary>
        public void SetCompany(string company, String password)
        {
            // ChangeDatabase only works on an open connection, so the connection is opened first
            // with the current ConnectionString.
            OpenConnection();
            Connection.ChangeDatabase(company);
            // The new string is rebuilt with the catalog and password and stored in
            // ConnectionString, so any later reopen after a close connects to the chosen company.
            // The password is set explicitly because an opened connection's string need not carry
            // it.
            var builder = new SqlConnectionStringBuilder(Connection.ConnectionString) { InitialCatalog = company, Password = password };
            ConnectionString = builder.ConnectionString;
        }

        /// <summary>
        /// A SqlConnection's string can only be assigned while the connection is closed, which is
        /// why the assignment sits inside the Closed check. Any other state leaves the connection
        /// as it is.
        /// </summary>
        void OpenConnection()
        {
            if (Connection.State == ConnectionState.Closed)
            {
                Connection.ConnectionString = ConnectionString;
                Connection.Open();
            }
        }

        /// <summary>
        /// Closes only from Open, so calling it twice, or on a connection that was never opened,
        /// does nothing.
        /// </summary>
        void CloseConnection()
        {
            if (Connection.State == ConnectionState.Open)
            {
                Connection.Close();
            }
        }

        /// <summary>
        /// Creates the group table with the composite key (FPG, JETNAME). An existing table is
        /// reported as Information and left unchanged.
        /// </summary>
        void AddGroupTable(List<LogItem> logItems)
        {
            OpenConnection();
            
            const Tables tableName = Tables.GroupTable;

            var logItem = new LogItem(Resources.GpUpdaterResources.LogAddGroupTableCaption);
            if (!FriendlyNameTableExists(tableName))
            {
                using (var command = Connection.CreateCommand())
                {
                    command.CommandText = string.Format("CREATE TABLE {0}({1} INT NOT NULL, {2} VARCHAR(100) PRIMARY KEY ({1}, {2}));",
                        JetFriendlyPhysicalGroup.Id, "FPG", "JETNAME");

                    command.ExecuteNonQuery();
                }
                logItem.SetResult(LogItemResult.Success, string.Format(Resources.GpUpdaterResources.LogGroupTableAddedMessage, tableName));
            }
            else
            {
                logItem.SetResult(LogItemResult.Information, string.Format(Resources.GpUpdaterResources.LogGroupTableAlreadyExistsMessage, JetFriendlyPhysicalGroup.Id));
            }

            logItems.Add(logItem);
        }

        void AddTableMapTable(List<LogItem> logItems)
        {

            OpenConnection();

            const Tables tableName = Tables.TableMapTable;

            var logItem = new LogItem(Resources.GpUpdaterResources.LogAddTableMapTableCaption);

            // Three outcomes: the table is absent and gets created; it exists without the TTN
            // column and all three tables are rebuilt; or it already has that column and is only
            // reported.
            if (!FriendlyNameTableExists(tableName))
            {
                CreateTableMapTable();
                logItem.SetResult(LogItemResult.Success, string.Format(Resources.GpUpdaterResources.LogTableMapTableAddedMessage, JetTableMap.Id));
            }
            else if (!TechnicalNameExistsOnTableMap(Connection))
            {
                // Drops all three tables through a separate connection and recreates them with
                // AddFriendlyNameTables. That call enters this method again, but now finds the
                // table absent and creates it, so the rebuild happens only once.
                var nestedResults = new List<LogItem>();
                DeleteFriendlyNameTables(nestedResults, ConnectionString);
                AddFriendlyNameTables(nestedResults);
                logItems.Add(new LogItem(Resources.GpUpdaterResources.LogUpgradeFriendlyNameTables, nestedResults));
            }
            else
            {
                logItem.SetResult(LogItemResult.Information, string.Format(Resources.GpUpdaterResources.LogTableMapTableAlreadyExistsMessage, JetTableMap.Id));
            }

            logItems.Add(logItem);
        }

        /// <summary>
        /// The column order sets the indexes used elsewhere: TTN at index 3 is what
        /// TechnicalNameExistsOnTableMap checks, and InsertTableRecords fills row[0] to row[3] in
        /// this order. The key is (FPG, TFN).
        /// </summary>
        void CreateTableMapTable()
        {
            using (var command = Connection.CreateCommand())
            {
                command.CommandText = string.Format(
                    "CREATE TABLE {0}({1} INT NOT NULL, {2} VARCHAR(100), {3} VARCHAR(100), {4} VARCHAR(100) PRIMARY KEY ({1}, {2}));",
                    JetTableMap.Id, "FPG", "TFN",
                    "TPN", "TTN");

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same three-way logic as AddTableMapTable, applied to JETFMAP and its FTN column.
        /// </summary>
        void AddFieldMapTable(List<LogItem> logItems)
        {
            OpenConnection();

            const Tables tableName = Tables.FieldMapTable;
            var logItem = new LogItem(Resources.GpUpdaterResources.LogAddFieldMapTableCaption);
            if (!FriendlyNameTableExists(tableName))
            {
                CreateFieldMapTable();
                logItem.SetResult(LogItemResult.Success, string.Format(Resources.GpUpdaterResources.LogFieldMapTableAddedMessage, JetFieldMap.Id));
            }
            else if (!TechnicalNameExistsOnFieldMap(Connection))
            {
                var nestedResults = new List<LogItem>();
                DeleteFriendlyNameTables(nestedResults, ConnectionString);
                AddFriendlyNameTables(nestedResults);
                logItems.Add(new LogItem(Resources.GpUpdaterResources.LogUpgradeFriendlyNameTables, nestedResults));
            }
            else
            {
                logItem.SetResult(LogItemResult.Information, string.Format(Resources.GpUpdaterResources.LogFieldMapTableAlreadyExistsMessage, JetFieldMap.Id));
            }

            logItems.Add(logItem);
        }

        /// <summary>
        /// The key is (TPN, FPG, FFN). The same column name can therefore appear once per table,
        /// but a repeated FFN within one table and group cannot be inserted.
        /// </summary>
        void CreateFieldMapTable()
        {
            using (var command = Connection.CreateCommand())
            {
                command.CommandText = string.Format(
                    "CREATE TABLE {0}({1} INT NOT NULL, {2} VARCHAR(100), {3} VARCHAR(100), {4} VARCHAR(100), {5} VARCHAR(100) PRIMARY KEY ({2}, {1}, {3}));",
                    JetFieldMap.Id, "FPG", "TPN",
                    "FFN", "FPN", "FTN");

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Fill loads the existing rows first, so only the rows appended afterwards are in the
        /// Added state and get sent. Because ContinueUpdateOnError is true, an insert that fails,
        /// such as one that repeats a key, marks that row with the error and the remaining rows
        /// carry on instead of throwing.
        /// </summary>
        void InsertTableRecords()
        {
            OpenConnection();
            try
            {
                using (var tableMapAdapter = new SqlDataAdapter("SELECT * FROM JETTMAP", Connection))
                {
                    // The insert parameters have no source columns, so this handler copies each
                    // row's values into them just before the insert runs.
                    tableMapAdapter.RowUpdating += tableMapAdapter_RowUpdating;
                    tableMapAdapter.ContinueUpdateOnError = true;
                    using (var jetTableMap = new DataTable("JETTMAP"))
                    {
                        tableMapAdapter.InsertCommand = new SqlCommand("INSERT INTO JETTMAP(FPG, TFN, TPN, TTN) VALUES(@GroupId, @FriendlyName, @PhysicalName, @TechnicalName)", Connection);
                        tableMapAdapter.InsertCommand.Parameters.Add("@GroupId", SqlDbType.Int);
                        tableMapAdapter.InsertCommand.Parameters.Add("@FriendlyName", SqlDbType.VarChar, 100);
                        tableMapAdapter.InsertCommand.Parameters.Add("@PhysicalName", SqlDbType.VarChar, 100);
                        tableMapAdapter.InsertCommand.Parameters.Add("@TechnicalName", SqlDbType.VarChar, 100);
                        tableMapAdapter.Fill(jetTableMap);

                        // The result is used as a dictionary keyed by table name; each entry
                        // becomes one row in group 0.
                        var gpTables = GpApplication.GetTables();

                        // add new table entries
                        foreach (var tableName in gpTables.Keys)
                        {
                            var row = jetTableMap.NewRow();
                            var gpTable = gpTables[tableName];
                            row[0] = 0;
                            row[1] = gpTable.FriendlyName;
                            row[2] = gpTable.PhysicalName;
                            row[3] = gpTable.TechnicalName;
                            jetTableMap.Rows.Add(row);
                        }

                        // GetChanges returns null when no rows were added, for example when
                        // GetTables is empty; in that case no update is made.
                        using (var newRows = jetTableMap.GetChanges(DataRowState.Added))
                        {
                            if (newRows != null)
                            {
                                tableMapAdapter.Update(newRows);
                                newRows.AcceptChanges();
                            }
                        }
                    }
                }
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Goes through every table and column that INFORMATION_SCHEMA lists and keeps the columns
        /// whose names are keys in gpFields. Each match adds a row holding the table name plus that
        /// field's names. Example: a matching column present in three tables gives three rows that
        /// differ only in TPN.
        /// </summary>
        void InsertFieldRecords()
        {
            OpenConnection();
            try
            {
                using (var fieldMapAdapter = new SqlDataAdapter("SELECT * FROM JETFMAP", Connection))
                {
                    fieldMapAdapter.RowUpdating += fieldMapAdapter_RowUpdating;
                    fieldMapAdapter.ContinueUpdateOnError = true;
                    using (var jetFieldMap = new DataTable("JETFMAP"))
                    {
                        fieldMapAdapter.InsertCommand = CreateFieldInsertCommand();
                        fieldMapAdapter.Fill(jetFieldMap);

                        // Keyed by column name; database columns with no entry here are skipped.
                        var gpFields = GpApplication.GetFields();

                        // add new field entries
                        foreach (var tableName in GetPhysicalTables())
                        {
                            foreach (var fieldName in GetPhysicalFields(tableName))
                            {
                                GpResource gpField;
                                if (gpFields.TryGetValue(fieldName, out gpField))
                                {
                                    var row = jetFieldMap.NewRow();
                                    row[0] = 0;
                                    row[1] = tableName;
                                    row[2] = gpField.FriendlyName;
                                    row[3] = gpField.PhysicalName;
                                    row[4] = gpField.TechnicalName;
                                    jetFieldMap.Rows.Add(row);
                                }
                            }
                        }

                        using (var newRows = jetFieldMap.GetChanges(DataRowState.Added))
                        {
                            if (newRows != null)
                            {
                                fieldMapAdapter.Update(newRows);
                                newRows.AcceptChanges();
                            }
                        }
                    }
                }
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Reads every name from INFORMATION_SCHEMA.TABLES, which includes views and all schemas,
        /// into a list and closes the reader before returning.
        /// </summary>
        IEnumerable<string> GetPhysicalTables()
        {
            var result = new List<string>();
            using (var command = Connection.CreateCommand())
            {
                command.CommandText = "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES";
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read()) 
                    {
                        result.Add(reader[0].ToString());
                    }
                    
                    reader.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Matches on TABLE_NAME alone, so tables with the same name in different schemas return
        /// their columns together. The name is passed as a parameter, not joined into the SQL text.
        /// </summary>
        IEnumerable<string> GetPhysicalFields(string tableName)
        {
            var result = new List<string>();
            using (var command = Connection.CreateCommand())
            {
                command.CommandText = "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @tableName";
                command.Parameters.Add("@tableName", SqlDbType.VarChar).Value = tableName;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read()) 
                    {
                        result.Add(reader[0].ToString());
                    }
                    
                    reader.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// The parameter names here must match the ones that fieldMapAdapter_RowUpdating fills in,
        /// and its five columns follow the JETFMAP column order.
        /// </summary>
        SqlCommand CreateFieldInsertCommand()
        {
            var insertCommand = new SqlCommand("INSERT INTO JETFMAP(FPG, TPN, FFN, FPN, FTN) VALUES(@GroupId, @TableName, @FriendlyName, @PhysicalName, @TechnicalName)", Connection);
            insertCommand.Parameters.Add("@GroupId", SqlDbType.Int);
            insertCommand.Parameters.Add("@TableName", SqlDbType.VarChar, 100);
            insertCommand.Parameters.Add("@FriendlyName", SqlDbType.VarChar, 100);
            insertCommand.Parameters.Add("@PhysicalName", SqlDbType.VarChar, 100);
            insertCommand.Parameters.Add("@TechnicalName", SqlDbType.VarChar, 100);
            return insertCommand;
        }

        /// <summary>
        /// Runs only for inserts and fills the parameters by row index, following the column order
        /// FPG, TFN, TPN, TTN.
        /// </summary>
        void tableMapAdapter_RowUpdating(object sender, SqlRowUpdatingEventArgs e)
        {
            if (e.StatementType == StatementType.Insert)
            {
                e.Command.Parameters["@GroupId"].Value = e.Row[0];
                e.Command.Parameters["@FriendlyName"].Value = e.Row[1];
                e.Command.Parameters["@PhysicalName"].Value = e.Row[2];
                e.Command.Parameters["@TechnicalName"].Value = e.Row[3];
            }
        }

        /// <summary>
        /// Same as the table-map handler, with five indexes in JETFMAP column order: FPG, TPN, FFN,
        /// FPN, FTN.
        /// </summary>
        void fieldMapAdapter_RowUpdating(object sender, SqlRowUpdatingEventArgs e)
        {
            if (e.StatementType == StatementType.Insert)
            {
                e.Command.Parameters["@GroupId"].Value = e.Row[0];
                e.Command.Parameters["@TableName"].Value = e.Row[1];
                e.Command.Parameters["@FriendlyName"].Value = e.Row[2];
                e.Command.Parameters["@PhysicalName"].Value = e.Row[3];
                e.Command.Parameters["@TechnicalName"].Value = e.Row[4];
            }
        }

        /// <summary>
        /// Releases the connection and GpApplication now; SuppressFinalize means the finalizer will
        /// not run afterwards.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The Disposed flag makes repeated calls do nothing. Managed objects are touched only when
        /// disposing is true, so the finalizer path does no more than set the flag.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    if (Connection != null)
                    {
                        CloseConnection();
                        Connection.Dispose();
                        GpApplication?.Dispose();
                        GpApplication = null;
                    }
                }
                Disposed = true;
            }
        }

        /// <summary>
        /// Runs only if Dispose was never called, and passes false so that no managed objects are
        /// touched.
        /// </summary>
        ~GpFriendlyNamesUpdater()
        {
            Dispose(false);
        }
    }
}
