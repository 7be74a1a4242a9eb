/*
 * Creates a TELRIREX_FKEYS table of foreign-key style links in a SQL Server database, fills it
 * from an embedded XML resource or from a text report of tables, keys and relationships, and can
 * drop it again. For a report, ParseTables splits the file with regular expressions into Table
 * objects that hold their Key and Relationship lists. AddRecords then turns each relationship into
 * one row per linked field, maps technical field names to physical ones through JETFMAP, checks
 * each row against the live schema, and lets a SqlDataAdapter insert the rows. The Tables, Keys
 * and TableLookup dictionaries are rebuilt at the start of each file load and shared by the
 * parsing and insert steps, so parsing must finish before AddRecords runs. The instance owns one
 * SqlConnection, which is opened and closed around each public call and disposed with the
 * instance. The existence checks open it only if it was closed, and then restore that state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Telrirex.Data;
using Telrirex.Data.Ado;
using GartaDex;
using TelrirexViews = Telrirex.GpUpdater.JetViews;
using Telrirex.GpUpdater.Resources;
using StringResources = GartaDex.Resources.StringResources;
using UI = TalbeTia.UI;
using Microsoft.Data.SqlClient;
using Regex = GartaDex.Regex;
using FriendlyNameTables = Telrirex.Data.Ado.FriendlyNameTables;

namespace Telrirex.GpUpdater
{
    internal class GpTableRelationshipsUpdater
        : IDisposable
    {
        /// <summary>
        /// Thrown by the parameterless AddTableRelationships when TELRIREX_FKEYS already exists, so
        /// the built-in set is not loaded over existing rows; the protected constructor supports
        /// serialization of the exception.
        /// </summary>
        [Serializable()]
        public class TableRelationshipsLoadedException
            : BelroTiaException
        {
            public TableRelationshipsLoadedException()
                : base()
            { }

            public TableRelationshipsLoadedException(string message)
                : base(message)
            { }

            public TableRelationshipsLoadedException(string message, System.Exception inner)
                : base(message, inner)
            { }

            protected TableRelationshipsLoadedException(SerializationInfo info, StreamingContext context)
                : base(info, context)
            { }
        }

        /// <summary>
        /// One table block parsed from the report. Its keys and relationships are filled only for
        /// the first block with a given physical name, and only when that name is not "temp".
        /// </summary>
        private class Table
        {
            #region Properties
            public string PhysicalName { get; set; }
            public string TechnicalName { get; set; }
            /// <summary>
            /// Created lazily on first read, so a Table built by the object initializer in
            /// ParseTables never exposes a null list.
            /// </summary>
            public System.Collections.Generic.List<Key> Keys
            {
                get
                {
                    return this.myKeys ?? (this.myKeys = new System.Collections.Generic.List<Key>());
                }
            }
            public System.Collections.Generic.List<Relationship> Relationships
            {
                get
                {
                    return this.myRelationships ?? (this.myRelationships = new System.Collections.Generic.List<Relationship>());
                }
            }
            #endregion

            #region Fields
            private System.Collections.Generic.List<Key> myKeys;
            private System.Collections.Generic.List<Relationship> myRelationships;
            #endregion
        }

        /// <summary>
        /// A named key of one table with its field names in report order; the order matters because
        /// CreateRelationshipRow pairs them by index with relationship fields.
        /// </summary>
        private class Key
        {
            #region Construction
            public Key(String name, System.Collections.Generic.IEnumerable<String> fields)
            {
                this.Name = name;
                // The fields are copied into a new list, so later changes to the caller's sequence
                // do not reach the key.
                this.Fields = new System.Collections.Generic.List<String>(fields);
            }
            #endregion

            #region Properties
            public String Name
            {
                get;
            }
            public System.Collections.Generic.List<String> Fields
            {
                get;
            }
            #endregion
        }

        /// <summary>
        /// One relationship from the report: the local linked fields in order, plus the technical
        /// name of the foreign table and the key name used on it. Together these form the lookup
        /// "ForeignTableName:KeyName" into the Keys dictionary.
        /// </summary>
        private class Relationship
        {
            #region Construction
            public Relationship(System.Collections.Generic.IEnumerable<string> fields, String foreignTableName, String keyName)
            {
                this.Fields = new System.Collections.Generic.List<string>(fields);
                this.ForeignTableName = foreignTableName;
                this.KeyName = keyName;
            }
            #endregion

            #region Properties
            public System.Collections.Generic.List<string> Fields
            {
                get;
            }
            public String ForeignTableName
            {
                get;
            }
            public String KeyName
            {
                get;
            }
            #endregion
        }

        #region Constants
        /// <summary>
        /// With Singleline, each match lazily spans from a "Table" line through a "Relationship:"
        /// line, an underline row, the section body and the next underline row, so one match is one
        /// table block of the report.
        /// </summary>
        private const string TablePattern = "(?<table>[\\s]*Table.*?[\\r\\n][\\s]*Relationship[\\s]*:[\\r\\n][\\s]*_+[\\r\\n].*?[\\r\\n][\\s]*_+)";
        /// <summary>
        /// Takes the text between "Table :" and "Record Size :" on the same line as the technical
        /// name; ParseTables trims the trailing spaces.
        /// </summary>
        private const string TechnicalNamePattern = "^[\\s]*Table[\\s]+:[\\s]+(?<technicalName>.+?)Record Size[\\s]+:.*$";
        /// <summary>
        /// Takes the first run of non-space characters after "Physical Name :" on any line of the
        /// block.
        /// </summary>
        private const string PhysicalNamePattern = "^.+Physical Name[\\s]+:[\\s]+(?<physicalName>[\\S]+).*$";
        /// <summary>
        /// Used with Multiline, this matches a numbered line, a line "... links to ... table X
        /// using key Y", a "Linked fields:" line, and then one or more indented lines, each
        /// captured as linkedField, up to a blank line. Because each line end is matched as "\n",
        /// every line of a relationship needs one.
        /// </summary>
        private const string SingleRelationshipPattern = "^[\\d]+.*?$[\\n]^.+?links to.+?table[\\s](?<foreignTable>.+?)using key[\\s](?<keyName>.+?)$[\\n]^.*?Linked fields:.*?$[\\n](^[\\s]+(?<linkedField>.+?)$[\\n])+^[\\s]*$[\\n]";
        /// <summary>
        /// Cuts out the relationship section of a block, from the "Relationship:" line through its
        /// closing underline row.
        /// </summary>
        private const string AllRelationshipsPattern = "([\\r\\n][\\s]*Relationship[\\s]*:[\\r\\n][\\s]*_+[\\r\\n].*?[\\r\\n][\\s]*_+)";
        /// <summary>
        /// A key entry is its name, then one or more attribute words such as Primary or Clustered,
        /// then its field text up to "Key Length: n". The field text is handed to KeyFieldsPattern.
        /// </summary>
        private const string SingleKeyPattern = "(?<keyName>[\\S].*?)((Primary|Create-Index|Clustered|Modifiable|Duplicates Allowed)[\\s]*)+(?<keyFieldContent>.*?)Key Length:[\\s]+[\\d]+[\\s]";
        /// <summary>
        /// Takes everything between the underlined "Keys" heading and the "Relationship:" line as
        /// the key section.
        /// </summary>
        private const string AllKeysPattern = "Keys[\\s]*[\\r\\n][\\s]*_+[\\r\\n](?<keyContent>.*?)Relationship[\\s]*:[\\r\\n]";
        /// <summary>
        /// Each match is one field name, optionally followed by attribute words (this list also
        /// allows Ignore Case), and ending at a line break or at the "Key Length" trailer.
        /// </summary>
        private const string KeyFieldsPattern = "([\\s]*?(?<field>[\\S].*?)((Primary|Create-Index|Clustered|Modifiable|Duplicates Allowed|Ignore Case)[\\s]+)*([\\r\\n]|((Primary|Create-Index|Clustered|Modifiable|Duplicates Allowed)[\\s]+)*Key Length:[\\s]+[\\d]+))";
        /// <summary>
        /// The primary key covers all five columns, so only an exact duplicate row is rejected. The
        /// column order here is what row[0] through row[4] mean everywhere in this class.
        /// </summary>
        private const string CreateTableCommand = "CREATE TABLE TELRIREX_FKEYS([Key Name] VARCHAR(100), [Table Name] VARCHAR(100),\r\n\t\t\t[Field Name] VARCHAR(100), [Foreign Table Name] VARCHAR(100), [Foreign Field Name] VARCHAR(100)\r\n\t\t\tPRIMARY KEY([Key Name], [Table Name], [Field Name], [Foreign Table Name], [Foreign Field Name]));";
        private const string InsertCommand = "INSERT INTO TELRIREX_FKEYS([Key Name], [Table Name], [Field Name], [Foreign Table Name], [Foreign Field Name]) VALUES(@KeyName, @TableName, @FieldName, @ForeignTableName, @ForeignFieldName);";
        private const string InsertParameterKeyName = "KeyName";
        private const string InsertParameterTableName = "TableName";
        private const string InsertParameterFieldName = "FieldName";
        private const string InsertParameterForeignTableName = "ForeignTableName";
        private const string InsertParameterForeignFieldName = "ForeignFieldName";
        /// <summary>
        /// Used for the DROP statement, the schema lookup and the DataTable name; the SELECT
        /// statements in AddRecords and AddDefaultRelationships spell the name out themselves.
        /// </summary>
        private const string FKEY_TableName = "TELRIREX_FKEYS";
        #endregion

        #region Properties
        private SqlConnection Connection
        {
            get;
            set;
        }
        private String ConnectionString
        {
            get;
            set;
        }
        /// <summary>
        /// Parsed tables keyed by physical name; only the first block for each physical name is
        /// kept, and "temp" blocks are left out.
        /// </summary>
        private System.Collections.Generic.Dictionary<String, Table> Tables
        {
            get;
            set;
        }
        /// <summary>
        /// All parsed keys across tables, keyed "technicalName:keyName". When a table has two keys
        /// with the same name, only the first is stored.
        /// </summary>
        private System.Collections.Generic.Dictionary<String, Key> Keys
        {
            get;
            set;
        }
        /// <summary>
        /// Every parsed block keyed by technical name, including the "temp" and duplicate blocks
        /// that Tables leaves out. Relationships name their foreign table by technical name, so
        /// this is how they resolve.
        /// </summary>
        private System.Collections.Generic.Dictionary<String, Table> TableLookup
        {
            get;
            set;
        }
        private bool Disposed
        {
            get;
            set;
        }
        #endregion


        #region Constructor
        public GpTableRelationshipsUpdater(String connectionString)
        {
            this.ConnectionString = connectionString;
            // The connection is created closed here; OpenConnection assigns the stored string
            // again before each open.
            this.Connection = new SqlConnection(this.ConnectionString);
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Drops TELRIREX_FKEYS in each database given. Null or empty strings are skipped, and a
        /// failure on one database propagates after earlier ones were already dropped.
        /// </summary>
        public static void DeleteTableRelationships(System.Collections.Generic.List<LogItem> logItems, params String[] connectionStrings)
        {
            // Collects one Warning item for each database whose table was actually dropped;
            // databases without the table add nothing.
            System.Collections.Generic.List<LogItem> clearLogItems = new System.Collections.Generic.List<LogItem> { };
            String itemCaption = String.Empty;
            String logActionDescription = String.Empty;
            foreach (String connectionString in connectionStrings)
            {
                if (!String.IsNullOrEmpty(connectionString))
                {
                    using (var connection = new SqlConnection(connectionString))
                    {
                        connection.Open();
                        // The finally closes the connection even when the existence check or the
                        // drop throws, so the exception leaves no open connection behind.
                        try
                        {
                            if (FKeyTableExists(connection))
                            {
                                DbCommand cmd = connection.CreateCommand();
                                cmd.CommandText = String.Format("DROP TABLE {0};", FKEY_TableName);
                                cmd.ExecuteNonQuery();
                                itemCaption = String.Format(GpUpdaterResources.LogDeleteTableRelationshipsFromDatabseCaption, connection.Database);
                                logActionDescription = String.Format(GpUpdaterResources.LogTableRelationshipsDeletedMessage, connection.Database);
                                clearLogItems.Add(new LogItem(itemCaption, LogItemResult.Warning, logActionDescription));
                            }
                        }
                        finally
                        {
                            connection.Close();
                        }
                    }
                }
            }
            // Two or more drops are grouped under one parent item. Exactly one is logged as a flat
            // item, reusing the caption and description left from the loop, which then belong to
            // that single drop. With no drops nothing is logged.
            if (clearLogItems.Count > 1)
            {
                logItems.Add(new LogItem(GpUpdaterResources.LogDeleteTableRelationshipsCaption, clearLogItems));
            }
            else
            {
                if (clearLogItems.Any())
                {
                    logItems.Add(new LogItem(itemCaption, LogItemResult.Warning, logActionDescription));
                }
            }
        }

        /// <summary>
        /// Uses the ADO.NET "TABLES" schema with restrictions catalog null, schema "dbo" and the
        /// table name, so only a dbo table of that name counts. The connection is returned in the
        /// state it had on entry.
        /// </summary>
        private static bool FKeyTableExists(SqlConnection connection)
        {
            var closed = connection.State == System.Data.ConnectionState.Closed;
            if (connection.State == System.Data.ConnectionState.Closed)
            {
                connection.Open();
            }
            try
            {
                var schema = connection.GetSchema("TABLES", new string[] { null, "dbo", FKEY_TableName });
                return schema.Rows.Count > 0;
            }
            finally
            {
                if (closed)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Loads the built-in set only into a database that has no TELRIREX_FKEYS yet, so the
        /// defaults are never loaded twice.
        /// </summary>
        public void AddTableRelationships(System.Collections.Generic.List<LogItem> logItems)
        {
            this.OpenConnection();
            try
            {
                if (FKeyTableExists(this.Connection))
                {
                    throw new TableRelationshipsLoadedException();
                }
                else
                {
                    this.AddDefaultRelationships(logItems);
                }
            }
            finally
            {
                this.CloseConnection();
            }
        }

        /// <summary>
        /// Loads relationships from a report file into the database, adding rows even when
        /// TELRIREX_FKEYS already exists. Exact duplicates are then rejected by the primary key
        /// without stopping the update, because ContinueUpdateOnError is set.
        /// </summary>
        public void AddTableRelationships(String tableRelationshipsFilePath, System.Collections.Generic.List<LogItem> logItems)
        {
            // Each precondition is checked before any parsing or schema change: the file must
            // exist, and the friendly-name tables and technical names must be present.
            // GetPhysicalName reads JETFMAP later, and that read depends on these.
            if (!File.Exists(tableRelationshipsFilePath))
            {
                throw new FileNotFoundException(String.Format(StringResources.FileNotFoundMessage, tableRelationshipsFilePath));
            }
            if (!this.FriendlyNameTablesExist() || !GpFriendlyNamesUpdater.TechnicalNamesExists(this.Connection))
            {
                throw new BelroTiaException(GpUpdaterResources.AddTableRelationshipsNoFriendlyNamesMessage);
            }
            // The dictionaries are fresh for each call, so a second file does not mix with the
            // tables or keys of an earlier one.
            this.Tables = new System.Collections.Generic.Dictionary<string, Table>();
            this.Keys = new System.Collections.Generic.Dictionary<string, Key>();
            this.TableLookup = new System.Collections.Generic.Dictionary<string, Table>();

            // Parsing runs before OpenConnection, so a malformed file fails without touching the
            // database; FriendlyNameTablesExist has already restored the closed connection.
            this.ParseTables(tableRelationshipsFilePath, logItems);

            this.OpenConnection();
            try
            {
                this.AddForeignKeysTable(logItems);
                this.AddRecords(logItems);
            }
            finally
            {
                this.CloseConnection();
            }
        }

        /// <summary>
        /// Creates TELRIREX_FKEYS if needed and bulk-loads the embedded "FKey_Data" rows. Every
        /// outcome, including an exception, ends up as a child item under one parent log item added
        /// in the finally. When the resource is not a byte array, only the table-creation item is
        /// recorded.
        /// </summary>
        private void AddDefaultRelationships(System.Collections.Generic.List<LogItem> logItems)
        {
            System.Collections.Generic.List<LogItem> resultsLogItems = new System.Collections.Generic.List<LogItem> { };
            try
            {
                this.AddForeignKeysTable(resultsLogItems);

                byte[] byteArray = TelrirexViews.ResourceManager.GetObject("FKey_Data") as byte[];
                if (byteArray != null)
                {
                    using (var memoryStream = new MemoryStream(byteArray))
                    {
                        using (SqlCommand insertCommand = this.Connection.CreateCommand())
                        {
                            using (var data = new System.Data.DataTable(FKEY_TableName))
                            {
                                using (var adapter = new SqlDataAdapter("SELECT * FROM TELRIREX_FKEYS", this.Connection))
                                {
                                    adapter.RowUpdating += new SqlRowUpdatingEventHandler(this.fKeysTableAdapter_RowUpdating);
                                    // Rows read from XML are in the Added state, so Update sends
                                    // each one through this insert command; the RowUpdating
                                    // handler copies the row values into its parameters.
                                    adapter.InsertCommand = this.CreateInsertCommand();
                                    adapter.ContinueUpdateOnError = true;

                                    // Fill runs first so the DataTable takes the column layout of
                                    // TELRIREX_FKEYS before the embedded XML is read into it.
                                    adapter.Fill(data);
                                    // The same bytes are read twice: once for the schema and then,
                                    // after rewinding, for the rows. Without resetting Position,
                                    // ReadXml would start at the end of the stream.
                                    data.ReadXmlSchema(memoryStream);
                                    memoryStream.Position = 0;
                                    data.ReadXml(memoryStream);
                                    adapter.Update(data);

                                    data.AcceptChanges();

                                    resultsLogItems.Add(new LogItem(GpUpdaterResources.LogAddRelationshipRecordsCaption, LogItemResult.Success,
                                        String.Format(GpUpdaterResources.LogRelationshipRecordsAddedMessage, FKEY_TableName)));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                resultsLogItems.Add(new LogItem(GpUpdaterResources.LogAddRelationshipRecordsCaption, LogItemResult.Failure, exception.Message));
            }
            finally
            {
                logItems.Add(new LogItem(GpUpdaterResources.LogAddDefaultRelationshipsCaption, resultsLogItems));
            }
        }

        /// <summary>
        /// True only when all three friendly-name tables named by FriendlyNameTables exist. The
        /// connection is opened once here, so the three TableExists calls see it open and do not
        /// reopen it.
        /// </summary>
        private bool FriendlyNameTablesExist()
        {
            var closed = this.Connection.State == System.Data.ConnectionState.Closed;
            if (this.Connection.State == System.Data.ConnectionState.Closed)
            {
                this.Connection.Open();
            }
            try
            {
                bool physicalGroupTableExists = this.TableExists(FriendlyNameTables.JetFriendlyPhysicalGroup.Id);
                bool tableMapTableExists = this.TableExists(FriendlyNameTables.JetTableMap.Id);
                bool fieldMapTableExists = this.TableExists(FriendlyNameTables.JetFieldMap.Id);

                return physicalGroupTableExists && tableMapTableExists && fieldMapTableExists;
            }
            finally
            {
                if (closed)
                {
                    this.Connection.Close();
                }
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Same schema query as FKeyTableExists, but on the instance connection and for any table
        /// name in the dbo schema.
        /// </summary>
        private bool TableExists(string tableName)
        {
            var closed = this.Connection.State == System.Data.ConnectionState.Closed;
            if (this.Connection.State == System.Data.ConnectionState.Closed)
            {
                this.Connection.Open();
            }
            try
            {
                var schema = this.Connection.GetSchema("TABLES", new string[] { null, "dbo", tableName });
                return schema.Rows.Count > 0;
            }
            finally
            {
                if (closed)
                {
                    this.Connection.Close();
                }
            }
        }

        /// <summary>
        /// Counts matching rows in INFORMATION_SCHEMA.COLUMNS by table and column name only,
        /// without a schema filter. Values are passed as parameters, so names from the report are
        /// not spliced into the SQL.
        /// </summary>
        private bool FieldExists(string tableName, string fieldName)
        {
            var closed = this.Connection.State == System.Data.ConnectionState.Closed;
            if (this.Connection.State == System.Data.ConnectionState.Closed)
            {
                this.Connection.Open();
            }
            try
            {
                var query = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @tableName AND COLUMN_NAME = @fieldName";
                using (var command = this.Connection.CreateCommand())
                {
                    command.CommandText = query;

                    command.Parameters.Add("@tableName", SqlDbType.VarChar).Value = tableName;
                    command.Parameters.Add("@fieldName", SqlDbType.VarChar).Value = fieldName;

                    return Convert.ToInt32(command.ExecuteScalar()) > 0;
                }
            }
            finally
            {
                if (closed)
                {
                    this.Connection.Close();
                }
            }
        }

        /// <summary>
        /// Parameters are added without source-column mappings; fKeysTableAdapter_RowUpdating fills
        /// them by name from row positions 0 to 4 before each insert.
        /// </summary>
        private SqlCommand CreateInsertCommand()
        {
            var command = new SqlCommand(InsertCommand, this.Connection);
            command.Parameters.Add(InsertParameterKeyName, SqlDbType.VarChar);
            command.Parameters.Add(InsertParameterTableName, SqlDbType.VarChar);
            command.Parameters.Add(InsertParameterFieldName, SqlDbType.VarChar);
            command.Parameters.Add(InsertParameterForeignTableName, SqlDbType.VarChar);
            command.Parameters.Add(InsertParameterForeignFieldName, SqlDbType.VarChar);
            return command;
        }

        /// <summary>
        /// Builds rows for every relationship of every non-"temp" parsed table. Rows are added only
        /// when the foreign table resolves through TableLookup and is not "temp" either. The rows
        /// are then pushed to the database in one adapter update.
        /// </summary>
        private void AddRecords(System.Collections.Generic.List<LogItem> logItems)
        {
            using (var adapter = new SqlDataAdapter("SELECT * FROM TELRIREX_FKEYS", this.Connection))
            {
                adapter.RowUpdating += new SqlRowUpdatingEventHandler(this.fKeysTableAdapter_RowUpdating);
                // With ContinueUpdateOnError, a row the server rejects, for example a primary-key
                // duplicate of an existing row, gets a row error and the remaining rows are still
                // inserted.
                adapter.ContinueUpdateOnError = true;
                using (var fKeysTable = new System.Data.DataTable(FKEY_TableName))
                {
                    adapter.InsertCommand = this.CreateInsertCommand();

                    // Fill gives the DataTable the five TELRIREX_FKEYS columns in declared order,
                    // which NewRow and the positional indexes rely on. Existing rows come in as
                    // Unchanged, so they are not sent back.
                    adapter.Fill(fKeysTable);
                    foreach (Table table in this.Tables.Values)
                    {
                        if (!table.PhysicalName.IsEquivalentTo("temp"))
                        {
                            foreach (Relationship relationship in table.Relationships)
                            {
                                // A relationship whose foreign technical name never appeared as a
                                // table block in the report is skipped without a log entry.
                                if (this.TableLookup.ContainsKey(relationship.ForeignTableName))
                                {
                                    Table relatedTable = this.TableLookup[relationship.ForeignTableName];
                                    if (!relatedTable.PhysicalName.IsEquivalentTo("temp"))
                                    {
                                        this.InsertRelationship(relationship, table, relatedTable, fKeysTable);
                                    }
                                }
                            }
                        }
                    }
                    UpdateTableChanges(adapter, fKeysTable);
                    logItems.Add(new LogItem(GpUpdaterResources.LogAddRelationshipRecordsCaption, LogItemResult.Success,
                        String.Format(GpUpdaterResources.LogRelationshipRecordsAddedMessage, FKEY_TableName)));
                }
            }
        }

        /// <summary>
        /// Sends only rows in the Added state. GetChanges returns null when nothing was added, and
        /// then no update is made.
        /// </summary>
        private void UpdateTableChanges(SqlDataAdapter adapter, System.Data.DataTable fKeysTable)
        {
            using (var editsTable = fKeysTable.GetChanges(DataRowState.Added))
            {
                if (editsTable != null)
                {
                    adapter.Update(editsTable);
                    editsTable.AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Adds the rows of one relationship all or nothing. If any field row fails ValidSchema,
        /// the rows collected so far are cleared and none are added. The relationship is also
        /// skipped when its key is unknown or either field list holds "[Not Found]".
        /// </summary>
        private void InsertRelationship(Relationship relationship, Table table, Table relatedTable, System.Data.DataTable fKeysTable)
        {
            // Counts the rows built so far, so that the n-th relationship field is paired with the
            // n-th key field in CreateRelationshipRow.
            int index = 0;
            // Keys are stored under "technicalName:keyName" by ParseKeys; the foreign table name
            // here is also technical, so the two lookups line up.
            if (this.Keys.ContainsKey(relationship.ForeignTableName + ":" + relationship.KeyName))
            {
                Key key = this.Keys[relationship.ForeignTableName + ":" + relationship.KeyName];
                if (!relationship.Fields.Contains("[Not Found]") && !key.Fields.Contains("[Not Found]"))
                {
                    var rows = new System.Collections.Generic.List<DataRow> { };
                    foreach (string field in relationship.Fields)
                    {
                        DataRow row = this.CreateRelationshipRow(relationship, table, relatedTable, fKeysTable, index, key, field);
                        if (!this.ValidSchema(row))
                        {
                            rows.Clear();
                            break;
                        }
                        rows.Add(row);
                        index++;
                    }
                    foreach (DataRow row in rows)
                    {
                        fKeysTable.Rows.Add(row);
                    }
                }
            }
        }

        /// <summary>
        /// Column 2 is the local field mapped to its physical name. Column 4 pairs by position when
        /// both lists have the same length: relationship fields [A, B] with key fields [X, Y] give
        /// A→X and then B→Y. With lengths 2 and 3, each row reuses its own mapped local field name
        /// as the foreign field.
        /// </summary>
        private DataRow CreateRelationshipRow(Relationship relationship, Table table, Table relatedTable, System.Data.DataTable fKeysTable, int fieldIndex, Key key, String field)
        {
            DataRow row = fKeysTable.NewRow();
            row[0] = relationship.KeyName;
            row[1] = table.PhysicalName;

            String csvFieldName = GetFieldName(table, field);
            row[2] = csvFieldName;
            row[3] = relatedTable.PhysicalName;
            String csvForeignFieldName = (relationship.Fields.Count == key.Fields.Count ? this.GetFieldName(relatedTable, key.Fields[fieldIndex]) : csvFieldName);
            row[4] = csvForeignFieldName;

            return row;
        }

        /// <summary>
        /// Each side is checked before insert, table first and then field, so only rows naming real
        /// tables and columns reach TELRIREX_FKEYS.
        /// </summary>
        private bool ValidSchema(DataRow row)
        {
            if (!this.TableExists(Convert.ToString(row[1])))
            {
                return false;
            }
            if (!this.TableExists(Convert.ToString(row[3])))
            {
                return false;
            }
            if (!this.FieldExists(Convert.ToString(row[1]), Convert.ToString(row[2])))
            {
                return false;
            }
            if (!this.FieldExists(Convert.ToString(row[3]), Convert.ToString(row[4])))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Falls back to the name as written in the report when JETFMAP has no mapping, so
        /// ValidSchema can still accept a field whose report name is already a real column.
        /// </summary>
        private String GetFieldName(Table table, String field)
        {
            var physicalName = GetPhysicalName(table.PhysicalName, field);
            if (!String.IsNullOrEmpty(physicalName))
            {
                return physicalName;
            }
            return field;
        }

        /// <summary>
        /// Returns FPN from the JETFMAP row whose FTN equals the field name and whose TPN equals
        /// the table's physical name. A missing row or a non-string value yields null. Needs the
        /// connection already open, which AddTableRelationships ensures.
        /// </summary>
        private string GetPhysicalName(string tablePhysicalName, string fieldTechnicalName)
        {
            using (var command = this.Connection.CreateCommand())
            {
                command.CommandText = "SELECT FPN FROM JETFMAP WHERE FTN = @FieldTechnicalName AND TPN = @TablePhysicalName";

                command.Parameters.Add("@FieldTechnicalName", SqlDbType.VarChar).Value = fieldTechnicalName;
                command.Parameters.Add("@TablePhysicalName", SqlDbType.VarChar).Value = tablePhysicalName;

                return command.ExecuteScalar() as string;
            }
        }
        #endregion

        #region Parsing
        /// <summary>
        /// The whole file is read into memory and matched block by block. A file with no table
        /// block at all throws before anything is stored.
        /// </summary>
        private void ParseTables(string tableRelationshipsFilePath, System.Collections.Generic.List<LogItem> logItems)
        {
            using (var streamReader = new StreamReader(tableRelationshipsFilePath))
            {
                var tableMatch = Regex.Match(streamReader.ReadToEnd(), TablePattern, RegexOptions.Singleline);
                if (!tableMatch.Success)
                {
                    throw new BelroTiaException(String.Format(GpUpdaterResources.InvalidTableRelationshipsFileMessage, tableRelationshipsFilePath));
                }
                while (tableMatch.Success)
                {
                    var technicalNameMatch = Regex.Match(tableMatch.Value, TechnicalNamePattern, RegexOptions.Multiline);
                    var physicalNameMatch = Regex.Match(tableMatch.Value, PhysicalNamePattern, RegexOptions.Multiline);

                    var table = new Table
                    {
                        TechnicalName = technicalNameMatch.Groups["technicalName"].Value.Trim(),
                        PhysicalName = physicalNameMatch.Groups["physicalName"].Value.Trim()
                    };

                    // Only the first block for a physical name, and no "temp" block, gets its keys
                    // and relationships parsed. A repeated physical name would otherwise make
                    // Dictionary.Add throw.
                    if (!this.Tables.ContainsKey(table.PhysicalName) && !table.PhysicalName.IsEquivalentTo("temp"))
                    {
                        this.ParseKeys(tableMatch.Value, table);
                        this.ParseRelationships(tableMatch.Value, table);

                        this.Tables.Add(table.PhysicalName, table);
                    }

                    // Every block, including skipped ones, is recorded by technical name. Two
                    // blocks with the same technical name make Add throw and stop parsing.
                    this.TableLookup.Add(table.TechnicalName, table);

                    tableMatch = tableMatch.NextMatch();
                }
                logItems.Add(new LogItem(GpUpdaterResources.LogReadTableRelationshipsFileCaption, LogItemResult.Success,
                    String.Format(GpUpdaterResources.LogTableRelationshipsFileReadMessage, tableRelationshipsFilePath)));
            }
        }

        /// <summary>
        /// Each match becomes one Relationship. The repeated linkedField group keeps all of its
        /// captures, trimmed and in file order, which fixes the field order used for key pairing.
        /// </summary>
        private void ParseRelationships(String tableContentString, Table table)
        {
            for (var relationshipMatch = Regex.Match(this.GetRelationships(tableContentString), SingleRelationshipPattern, RegexOptions.Multiline); relationshipMatch.Success; relationshipMatch = relationshipMatch.NextMatch())
            {
                var linkedFields = new System.Collections.Generic.List<string> { };
                foreach (Capture linkedFieldCapture in relationshipMatch.Groups["linkedField"].Captures)
                {
                    linkedFields.Add(linkedFieldCapture.Value.Trim());
                }
                var relationship = new Relationship(linkedFields, relationshipMatch.Groups["foreignTable"].Value.Trim(), relationshipMatch.Groups["keyName"].Value.Trim());
                table.Relationships.Add(relationship);
            }
        }

        /// <summary>
        /// Returns the relationship section of a block, or an empty string when there is none, so
        /// ParseRelationships then finds no matches.
        /// </summary>
        private String GetRelationships(String tableContentString)
        {
            var relationshipsMatch = Regex.Match(tableContentString, AllRelationshipsPattern, RegexOptions.Singleline);
            if (!relationshipsMatch.Success)
            {
                return String.Empty;
            }
            return relationshipsMatch.Value;
        }

        /// <summary>
        /// Keys without any parsed field are dropped. Every other key goes into the table's own
        /// list, but only the first with a given name goes into the shared Keys dictionary.
        /// </summary>
        private void ParseKeys(string tableContentString, Table table)
        {
            for (var keyMatch = Regex.Match(this.GetTableKeyContent(tableContentString), SingleKeyPattern, RegexOptions.Singleline); keyMatch.Success; keyMatch = keyMatch.NextMatch())
            {
                var keyFields = this.ParseKeyFields(keyMatch.Groups["keyFieldContent"].Value);
                if (keyFields.Count > 0)
                {
                    var key = new Key(keyMatch.Groups["keyName"].Value.Trim(), keyFields);
                    table.Keys.Add(key);
                    if (!this.Keys.ContainsKey(table.TechnicalName + ":" + key.Name))
                    {
                        this.Keys.Add(table.TechnicalName + ":" + key.Name, key);
                    }
                }
            }
        }

        /// <summary>
        /// Blank matches are discarded after trimming, so padding lines between fields do not
        /// become empty field names.
        /// </summary>
        private System.Collections.Generic.List<string> ParseKeyFields(String keyFieldContent)
        {
            var fields = new System.Collections.Generic.List<string> { };
            for (var fieldMatch = Regex.Match(keyFieldContent, KeyFieldsPattern, RegexOptions.Singleline); fieldMatch.Success; fieldMatch = fieldMatch.NextMatch())
            {
                var keyField = fieldMatch.Groups["field"].Value.Trim();
                if (!String.IsNullOrEmpty(keyField))
                {
                    fields.Add(keyField);
                }
            }
            return fields;
        }

        /// <summary>
        /// Returns the trimmed key section, or an empty string when the block has no Keys heading,
        /// in which case ParseKeys adds nothing.
        /// </summary>
        private String GetTableKeyContent(string tableContentString)
        {
            var keysMatch = Regex.Match(tableContentString, AllKeysPattern, RegexOptions.Singleline);
            if (!keysMatch.Success)
            {
                return String.Empty;
            }
            return keysMatch.Groups["keyContent"].Value.Trim();
        }
        #endregion

        /// <summary>
        /// Creates TELRIREX_FKEYS only when the dbo table is missing, and logs either Success or
        /// Information. Relies on the caller having opened the connection, because FKeyTableExists
        /// then leaves it open.
        /// </summary>
        private void AddForeignKeysTable(System.Collections.Generic.List<LogItem> logItems)
        {
            using (SqlCommand createTableCommand = this.Connection.CreateCommand())
            {
                var logItem = new LogItem(GpUpdaterResources.LogAddForeignKeysTable);

                if (!FKeyTableExists(this.Connection))
                {
                    createTableCommand.CommandText = CreateTableCommand;
                    createTableCommand.ExecuteNonQuery();
                    logItem.SetResult(LogItemResult.Success, String.Format(GpUpdaterResources.LogForeignKeysTableAddedMessage, FKEY_TableName));
                }
                else
                {
                    logItem.SetResult(LogItemResult.Information, GpUpdaterResources.LogForeignKeysTableAlreadyExistsMessage);
                }
                logItems.Add(logItem);
            }
        }

        private void OpenConnection()
        {
            if (this.Connection.State == System.Data.ConnectionState.Closed)
            {
                // ConnectionString can only be assigned while the connection is closed, which the
                // state check guarantees.
                this.Connection.ConnectionString = this.ConnectionString;
                this.Connection.Open();
            }
        }

        private void CloseConnection()
        {
            if (this.Connection.State == System.Data.ConnectionState.Open)
            {
                this.Connection.Close();
            }
        }

        #region Event handlers
        /// <summary>
        /// Copies row columns 0 to 4 into the insert parameters for each Insert statement.
        /// Positions follow the CREATE TABLE column order, so reordering those columns would store
        /// values in the wrong fields.
        /// </summary>
        private void fKeysTableAdapter_RowUpdating(object sender, SqlRowUpdatingEventArgs e)
        {
            if (e.StatementType == StatementType.Insert)
            {
                e.Command.Parameters[InsertParameterKeyName].Value = e.Row[0];
                e.Command.Parameters[InsertParameterTableName].Value = e.Row[1];
                e.Command.Parameters[InsertParameterFieldName].Value = e.Row[2];
                e.Command.Parameters[InsertParameterForeignTableName].Value = e.Row[3];
                e.Command.Parameters[InsertParameterForeignFieldName].Value = e.Row[4];
            }
        }
        #endregion

        #region IDisposable Implementation
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs once: a true argument closes and disposes the connection, and the finalizer path
        /// only sets the flag, so another managed object is not touched during finalization.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!this.Disposed)
            {
                if (disposing)
                {
                    if (this.Connection != null)
                    {
                        this.CloseConnection();
                        this.Connection.Dispose();
                    }
                }
                this.Disposed = true;
            }
        }

        ~GpTableRelationshipsUpdater()
        {
            this.Dispose(false);
        }
        #endregion
    }
}
