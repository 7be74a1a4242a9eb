/*
 * Reads SQL Server metadata and turns it into table, field, key, foreign-key and index
 * descriptions for the ADO data source layer. LoadTables lists tables and views and can attach
 * record counts from an OLE DB statistics rowset, read once per instance over the interop
 * connection. LoadFields maps each column's type name to a provider type code through a DataTypes
 * collection. Column lists and data types are cached in static dictionaries shared by every
 * instance, and index lists are fetched only when a table raises IndexesRequested. Overflow on
 * decimal reads and sums falls back to double arithmetic.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Runtime.Serialization;
using ADODB;
using Microsoft.Data.SqlClient;
using GartaDex;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using Telrirex.Services.Shared.Models;

namespace Telrirex.Data.Ado {
    /// <summary>
    /// Derived types can narrow or rename what gets loaded by overriding ShouldLoadTable,
    /// ShouldLoadField, RemovePostfix, ShouldOverwriteTable, TryGetSqlVersion and
    /// TryLoadRecordCount.
    /// </summary>
    class SqlDataSource : AdoDataSource {
        protected const string Tables = "Tables";
        protected const string TableNameColumn = "table_name";
        protected const string CatalogNameColumn = "table_catalog";
        protected const string SchemaNameColumn = "table_schema";
        protected const string TableTypeColumn = "table_type";
        protected const string FieldNameColumn = "column_name";
        /// <summary>
        /// DATA_TYPE matches the alias in GetColumnsSql. TYPENAME and PROVIDERDBTYPE are looked up
        /// in the DataTypes metadata collection, and CARDINALITY names the count column of the
        /// statistics table.
        /// </summary>
        protected const string FieldTypeColumn = "DATA_TYPE";
        protected const string FieldTypeNameColumn = "TYPENAME";
        protected const string ProviderFieldTypeColumn = "PROVIDERDBTYPE";
        protected const string IsKeyColumn = "ISKEY";
        protected const string KeyFieldNameColumn = "COLUMNNAME";
        protected const string RecordCountColumn = "CARDINALITY";

        /// <summary>
        /// Every field constant is prefixed with its bracketed view name, so the index query can
        /// use them in correlated subqueries without ambiguity.
        /// </summary>
        static class SystemViews {
            public static class IndexColumns {
                public const string Id = "[sys].[index_columns]";
                public static class Fields {
                    public const string ObjectId = $"{Id}.[object_id]";
                    public const string IndexId = $"{Id}.[index_id]";
                    public const string KeyOrdinal = $"{Id}.[key_ordinal]";
                    public const string ColumnId = $"{Id}.[column_id]";
                }
            }
            public static class Indexes {
                public const string Id = "[sys].[indexes]";
                public static class Fields {
                    public const string Type = $"{Id}.[type]";
                    public const string ObjectId = $"{Id}.[object_id]";
                    public const string IndexId = $"{Id}.[index_id]";
                    public const string IsDisabled = $"{Id}.[is_disabled]";
                }
            }
            public static class Columns {
                public const string Id = "[sys].[columns]";
                public static class Fields {
                    public const string Name = $"{Id}.[name]";
                    public const string ObjectId = $"{Id}.[object_id]";
                    public const string ColumnId = $"{Id}.[column_id]";
                }
            }
            public static class Tables {
                public const string Id = "[sys].[tables]";
                public static class Fields {
                    public const string ObjectId = $"{Id}.[object_id]";
                    public const string Name = $"{Id}.[name]";
                }
            }
            public static class Views {
                public const string Id = "[sys].[views]";
                public static class Fields {
                    public const string ObjectId = $"{Id}.[object_id]";
                    public const string Name = $"{Id}.[name]";
                }
            }
        }

        /// <summary>
        /// Static and keyed by "catalog.schema.table", so every instance shares it. Nothing in this
        /// class removes entries, so later column changes are not picked up while the process runs.
        /// </summary>
        private static readonly Dictionary<string, DataTable> TableColumnsCache = new Dictionary<string, DataTable>();
        /// <summary>
        /// Keyed by database name. Access is serialized by locking the dictionary itself.
        /// </summary>
        private static readonly Dictionary<string, DataTable> DataTypeCache = new Dictionary<string, DataTable>();
        /// <summary>
        /// Null until the first read of IsSql2012OrNewer. The result, including false after a
        /// failed probe, is kept and never re-queried.
        /// </summary>
        bool? myIsSql2012OrNewer;
        /// <summary>
        /// Double-checked locking keeps the server probe to one run per instance. Major version 11
        /// or higher counts as true, so "11.0.2100.60" gives 11 and true, while "10.50.1600.1"
        /// gives 10 and false.
        /// </summary>
        bool IsSql2012OrNewer { get {
                if( !myIsSql2012OrNewer.HasValue ) {
                    lock( IsSql2012OrNewerLock ) {
                        if( !myIsSql2012OrNewer.HasValue ) {
                            if( TryGetSqlVersion( out int version ) )
                                myIsSql2012OrNewer = version >= 11;
                            else
                                myIsSql2012OrNewer = false;
                        }
                    }
                }
                return myIsSql2012OrNewer.Value;
            } }
        /// <summary>
        /// Filled by TryLoadStatisticsTable and keyed on catalog, schema and table so that
        /// Rows.Find can look up one table's count.
        /// </summary>
        DataTable myStatisticsTable;
        /// <summary>
        /// Set by TryLoadStatisticsTable: true after a full load, false after any exception.
        /// </summary>
        bool loadStatisticsTable;
        [DataMember] object IsSql2012OrNewerLock { get; set; } = new();

        /// <summary>
        /// Both flags are cast from the info object, so a null value there throws here.
        /// </summary>
        public SqlDataSource(AdoDataSourceInfo info) : this( info, new SqlDataSourceSchema( (bool) info.CaseSensitiveSchema, (bool) info.UseNoLockHint ) ) { }
        protected SqlDataSource(AdoDataSourceInfo info, SqlDataSourceSchema schema) : base( info, schema ) { }

        protected override bool SupportsBatchQueryExecution => true;

        protected override DbDataAdapter CreateDataAdapter(string query, DbConnection connection) {
            return new SqlDataAdapter( query, (SqlConnection) connection );
        }
        protected override DbConnection CreateConnection() {
            return new SqlConnection( ConnectionString );
        }
        protected override string ConnectionString => Info.ProviderConnectionString;
        /// <summary>
        /// Loads the whole metadata list before returning, so the enumerator walks an in-memory
        /// dictionary after the connection is already disposed.
        /// </summary>
        protected override IEnumerator<AdoTableInfo> LoadTables(GetObjectCaptionDelegate getObjectCaption) {
            // Counts are needed either to hide empty tables or to show counts. Once one count
            // lookup fails, the flag turns false and no later table is tried.
            bool tryLoadRecordCount = !Info.DisplayEmptyTables || Info.DisplayRecordCount;
            using( var connection = (SqlConnection) CreateConnection() ) {
                OpenConnection( connection );
                // The comparer follows the flag. It decides whether names that differ only by
                // case clash in this dictionary.
                Dictionary<string, AdoTableInfo> tables = new Dictionary<string, AdoTableInfo>( Info.CaseSensitiveSchema ? StringComparer.CurrentCulture : StringComparer.CurrentCultureIgnoreCase );
                // Views and base tables come from one metadata call and are told apart by the
                // table_type value "VIEW".
                var schema = connection.GetSchema( SqlClientMetaDataCollectionNames.Tables );
                foreach( DataRow row in schema.Rows ) {
                    uint? recordCount = null;
                    var tableName = row[TableNameColumn] as string;
                    var isView = row[TableTypeColumn] as string == "VIEW";
                    if( ShouldLoadTable( tableName, isView ) ) {
                        var catalogName = row[CatalogNameColumn] as string;
                        var schemaName = row[SchemaNameColumn] as string;
                        // If EmptyTable is false we should check is there record in this table or not. If there isn't any record in table it doesn't load
                        if( tryLoadRecordCount && !isView )
                            tryLoadRecordCount = TryLoadRecordCount( catalogName , schemaName , tableName , ref recordCount );

                        // The name is trimmed before the dictionary lookup, so two database names
                        // that share a base name collide here. The postfix is kept on the table
                        // info, and later queries put it back.
                        tableName = RemovePostfix( tableName , out string postfix );
                        var tableCaption = getObjectCaption( tableName );

                        var adoTable = new AdoTableInfo( tableName , tableCaption , catalogName , schemaName , Info.CaseSensitiveSchema , isView , recordCount ) { Postfix = postfix };
                        // Indexes are not loaded here. Table_IndexesRequested runs only when the
                        // table asks for them.
                        adoTable.IndexesRequested += Table_IndexesRequested;

                        // On a name clash, the first table wins unless ShouldOverwriteTable says
                        // otherwise. Remove and Add replace the entry under the same key.
                        if( tables.TryGetValue( adoTable.Name , out AdoTableInfo existingTable ) ) {
                            if( ShouldOverwriteTable( existingTable , adoTable ) ) {
                                tables.Remove( adoTable.Name );
                                tables.Add( adoTable.Name , adoTable );
                            }
                        } else {
                            tables.Add( adoTable.Name , adoTable );
                        }
                    }
                }

                return tables.Values.GetEnumerator();
            }
        }
        /// <summary>
        /// An iterator: the connection opens when enumeration starts and closes when it finishes or
        /// the enumerator is disposed.
        /// </summary>
        protected override IEnumerator<FieldInfo> LoadFields(AdoTableInfo table, GetObjectCaptionDelegate getObjectCaption) {
            using( var connection = (SqlConnection) CreateConnection() ) {
                OpenConnection( connection );
                var schemaColumns = GetSchemaColumns( connection , table );
                var dataTypes = GetDataTypes( connection );
                // One DataView is reused for every column, and only its RowFilter changes per row.
                var typeTableView = new DataView( dataTypes );
                foreach( DataRow row in schemaColumns.Rows ) {
                    var fieldName = row[FieldNameColumn] as string;
                    if( ShouldLoadField( fieldName ) ) {
                        int fieldType;
                        var fieldTypeName = row[FieldTypeColumn] as string;
                        // Selects the DataTypes row whose TYPENAME equals the column's DATA_TYPE,
                        // such as 'int' or 'nvarchar'.
                        typeTableView.RowFilter = $"{FieldTypeNameColumn} = '{fieldTypeName}'";
                        if( typeTableView.Count > 0 )
                            fieldType = (int) typeTableView[0][ProviderFieldTypeColumn];
                        else
                            fieldType = SqlDbType.Udt.GetHashCode();
                        var fieldCaption = getObjectCaption( fieldName );
                        yield return new FieldInfo( fieldName , fieldCaption , fieldType , Info.CaseSensitiveSchema );
                    }
                }
            }
        }
        /// <summary>
        /// Errors in the lookup are swallowed, so a failure looks the same as a table without a
        /// primary key: an empty sequence.
        /// </summary>
        protected override IEnumerator<string> LoadPrimaryKey(AdoTableInfo table) {
            using( Impersonator.Impersonate() ) {
                List<string> primaryKey = new List<string>();
                try {
                    using( var connection = (SqlConnection) CreateConnection() ) {
                        // sp_pkeys is called with only @table_name, so schema and catalog are not
                        // passed to the procedure.
                        using( var command = new SqlCommand( "sp_pkeys" , connection ) ) {
                            command.CommandType = CommandType.StoredProcedure;
                            command.Parameters.AddWithValue( "@table_name" , table.Name );
                            OpenConnection( connection );
                            // Names are buffered into a list and the reader is closed before
                            // anything is yielded, so callers never iterate against an open
                            // reader.
                            using( SqlDataReader reader = command.ExecuteReader() ) {
                                while( reader.Read() ) {
                                    primaryKey.Add( reader[FieldNameColumn].ToString() );
                                }
                            }
                        }
                    }
                }
                catch {
                }
                if( primaryKey.Count == 0 )
                    yield break;

                foreach( var field in primaryKey )
                    yield return field;
            }
        }
        /// <summary>
        /// Unlike the other loaders, this uses the shared Connection property instead of opening a
        /// new connection.
        /// </summary>
        protected override IEnumerator<TableLink> LoadForeignKeys(AdoTableInfo table) {
            using( Impersonator.Impersonate() ) {
                DataTable schemaForeignKeys = null;
                try {
                    // Restrictions take the form of the ForeignKeys collection, and the last three
                    // positions carry catalog, schema and table name. Only
                    // BelroTiaException is caught, and other errors reach the caller.
                    string[] restrictions = new string[] { null, null, null, table.Catalog, table.Schema, table.Name + table.Postfix };
                    // The table name is joined with its postfix so that it matches the name stored
                    // in the database.
                    schemaForeignKeys = Connection.GetSchema( SqlClientMetaDataCollectionNames.ForeignKeys, restrictions );
                }
                catch( BelroTiaException ) {
                    // do nothing
                }

                // A null result means the GetSchema call threw BelroTiaException, and no links are
                // produced.
                if( schemaForeignKeys == null )
                    yield break;

                // Each TableLink takes its values from the row's column_name, table_schema and
                // table_name columns, in that order.
                var relations = schemaForeignKeys.AsEnumerable().Select( info => new { field = info[FieldNameColumn], foreignTable = info[SchemaNameColumn], foreignField = info[TableNameColumn] } );
                foreach( var relation in relations ) {
                    string field = relation.field.ToString();
                    string foreignTable = relation.foreignTable.ToString();
                    string foreignField = relation.foreignField.ToString();
                    TableLink link = new TableLink( table.Name , foreignTable , field , foreignField );
                    yield return link;
                }
            }
        }
        /// <summary>
        /// Identifiers are quoted with double quotes, trimming wraps the expression in RTRIM, and
        /// Unicode literals get an N prefix, so 'abc' becomes N'abc'.
        /// </summary>
        protected override void LoadSchemaLiteralsFromDatabase(AdoDataSourceSchemaLiterals literals) {
            literals.QuotePrefix = "\"";
            literals.QuoteSuffix = "\"";
            literals.TrimFormatString = "RTRIM({0})";
            literals.UnicodeLiteralEscape = "N";
        }
        /// <summary>
        /// SQL Server decimals can hold more digits than .NET decimal, so reading one through the
        /// base path can overflow.
        /// </summary>
        protected override object GetColumnValue(IDataReader reader , string tableId , int columnIndex , object defaultValue = null) {
            try {
                return base.GetColumnValue( reader , tableId , columnIndex , defaultValue );
            }
            catch( OverflowException ) {
                var sqlReader = (SqlDataReader) reader;
                var columnType = sqlReader.GetFieldType( columnIndex );
                // Only decimal columns are rescued, by reading them as SqlDecimal and converting
                // to double, which loses precision. Any other overflow is rethrown.
                if( columnType == typeof( decimal ) ) {
                    return sqlReader.GetSqlDecimal( columnIndex ).ToSqlDouble().Value;
                } else {
                    throw;
                }
            }
        }
        /// <summary>
        /// When the base sum overflows, this falls back to reading every value of the first column
        /// and adding them as doubles on the client.
        /// </summary>
        protected override double QuerySum(IListQuery query) {
            try {
                return base.QuerySum( query );
            }
            catch( OverflowException ) {
                // The query is logged and reported as progress before it runs, so it appears even
                // if opening the reader fails.
                var queryString = QueryRecordsString( query , true , out bool _ , out bool _ );
                ReportQueryProgress( QueryProgressType.SqlQuery , queryString );
                TelrirexLogger.Instance.Log( () => queryString );
                using( var reader = OpenReader( queryString ) ) {
                    return ReadValues( reader , query.Table , 0 , false ).Sum( value => value != null && value != DBNull.Value && !value.Equals( string.Empty ) ? Convert.ToDouble( value ) : 0 );
                }
            }
        }
        /// <summary>
        /// On SQL Server 2012 or newer, the provider entry of the ADO connection string is switched
        /// to MSOLEDBSQL, and older or unknown versions keep the base string.
        /// </summary>
        protected override string GetInteropConnectionString() {
            if( IsSql2012OrNewer ) {
                var connectionString = new AdoConnectionStringSetting( ((SettingCollection<string>) Info.AdoConnectionString).Clone() );
                // The change is made on the value returned by Clone(), not directly on
                // Info.AdoConnectionString.
                connectionString.Values[ "provider" ].Value.Value = "MSOLEDBSQL";
                return (string) connectionString;
            }

            return base.GetInteropConnectionString();
        }

        /// <summary>
        /// The base loads every table and view. Overrides return false to skip one before any count
        /// or caption work is done.
        /// </summary>
        protected virtual bool ShouldLoadTable(string tableName, bool isView) {
            return true;
        }
        protected virtual bool ShouldLoadField(string fieldName) {
            return true;
        }
        /// <summary>
        /// The base leaves names unchanged with an empty postfix. Overrides split off a suffix,
        /// which other queries append back as Name + Postfix.
        /// </summary>
        protected virtual string RemovePostfix(string tableName, out string postfix) {
            postfix = string.Empty;
            return tableName;
        }
        /// <summary>
        /// Called only when two tables share a name after the postfix is removed. Returning true
        /// makes the newer row replace the earlier one.
        /// </summary>
        protected virtual bool ShouldOverwriteTable(AdoTableInfo existingTable, AdoTableInfo newTable) {
            return false;
        }

        /// <summary>
        /// Returns the major version from SERVERPROPERTY('productversion'), the part before the
        /// first dot. Any exception is logged and reported as false with version 0.
        /// </summary>
        protected virtual bool TryGetSqlVersion(out int version) {
            version = 0;

            try {
                using( Impersonator.Impersonate() ) {
                    using( var connection = (SqlConnection) CreateConnection() ) {
                        OpenConnection( connection );
                        using( var command = connection.CreateCommand() ) {
                            // The timeout is cast from the info object, so a missing value throws,
                            // and that exception is caught below.
                            command.CommandTimeout = (int) Info.CommandTimeout;
                            command.CommandText = "SELECT SERVERPROPERTY('productversion')";
                            var reader = command.ExecuteReader();
                            if( reader.Read() ) {
                                var versionString = Convert.ToString( reader[ 0 ] );
                                TelrirexLogger.Instance.Log( () => "Database Version: " + versionString );
                                // For "13.0.5026.0" the first item is "13", so version becomes 13.
                                // A non-numeric first item makes the method return false.
                                var items = versionString.Split( new[] { '.' } );
                                if( items.Length > 0 && int.TryParse( items[ 0 ] , out int v ) ) {
                                    version = v;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch( Exception ex ) {
                TelrirexLogger.Instance.Log( ex );
            }

            return false;
        }
        /// <summary>
        /// Builds one query that lists the key columns of every enabled index on the table or view,
        /// with index id, index type and column name. Rows are ordered by index id and then key
        /// position, which the grouping in Table_IndexesRequested relies on.
        /// </summary>
        protected string BuildSqlIndexQuery(AdoTableInfo table) {
            // Views and tables live in separate catalog views, so the source of the object id and
            // name depends on IsView.
            string tables = table.IsView ? SystemViews.Views.Id : SystemViews.Tables.Id;
            string tableObjectId = table.IsView ? $"{SystemViews.Views.Fields.ObjectId}" : $"{SystemViews.Tables.Fields.ObjectId}";
            string tableName = table.IsView ? $"{SystemViews.Views.Fields.Name}" : $"{SystemViews.Tables.Fields.Name}";
            // A correlated subquery turns each column_id of an index_columns row into the column
            // name, matching on both object and column id.
            string subSelectIndexColumnNameByColumnIdObjectIdColumns = $"(SELECT {SystemViews.Columns.Fields.Name} "
                    + $"FROM {SystemViews.Columns.Id} "
                    + $"WHERE {SystemViews.Columns.Fields.ColumnId} = {SystemViews.IndexColumns.Fields.ColumnId} "
                    + $"AND {SystemViews.Columns.Fields.ObjectId} = {SystemViews.IndexColumns.Fields.ObjectId})";
            string subSelectIndexTypeByIndexIdObjectIdIndexes = $"(SELECT {SystemViews.Indexes.Fields.Type} "
                + $"FROM {SystemViews.Indexes.Id} "
                + $"WHERE {SystemViews.Indexes.Fields.IndexId} = {SystemViews.IndexColumns.Fields.IndexId} "
                + $"AND {SystemViews.Indexes.Fields.ObjectId} = {SystemViews.IndexColumns.Fields.ObjectId})";

            // The table name with its postfix is embedded as a literal with single quotes doubled,
            // so O'Brien becomes O''Brien. The EXISTS filter leaves out disabled indexes.
            return $"SELECT {SystemViews.IndexColumns.Fields.IndexId} AS Id, "
                + $"{subSelectIndexTypeByIndexIdObjectIdIndexes} AS Type, {subSelectIndexColumnNameByColumnIdObjectIdColumns} AS ColumnName "
                + $"FROM {SystemViews.IndexColumns.Id} "
                + $"WHERE EXISTS (SELECT TOP 1 {SystemViews.Indexes.Fields.IndexId} FROM {SystemViews.Indexes.Id} "
                    + $"WHERE {SystemViews.Indexes.Fields.IsDisabled} = 0 "
                    + $"AND {SystemViews.Indexes.Fields.IndexId} = {SystemViews.IndexColumns.Fields.IndexId} "
                    + $"AND {SystemViews.Indexes.Fields.ObjectId} = {SystemViews.IndexColumns.Fields.ObjectId}) "
                    + $"AND {SystemViews.IndexColumns.Fields.ObjectId} = (SELECT {tableObjectId} "
                    + $"FROM {tables} WHERE {tableName} = '{(table.Name + table.Postfix).Replace( "'" , "''" )}') "
                    + $"ORDER BY {SystemViews.IndexColumns.Fields.IndexId}, {SystemViews.IndexColumns.Fields.KeyOrdinal}";
        }
        /// <summary>
        /// Loads the statistics table lazily on first use and retries while it is empty. Returns
        /// true when statistics are available, even if this table has no row, and then recordCount
        /// stays null. Any exception gives false.
        /// </summary>
        protected virtual bool TryLoadRecordCount(string catalog , string schema , string table , ref uint? recordCount) {
            try {
                // An empty table after a load also triggers a reload, so a server that returns no
                // statistics is queried again for each table.
                if( myStatisticsTable == null || myStatisticsTable.Rows.Count == 0 )
                    TryLoadStatisticsTable();

                // This checks whether the most recent load succeeded, not whether rows were found.
                if( loadStatisticsTable ) {
                    DataRow row = myStatisticsTable.Rows.Find( new[] { catalog , schema , table } );
                    if( row != null )
                        recordCount = Convert.ToUInt32( row[RecordCountColumn] );
                    return true;
                }

                return false;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// The lock covers both the lookup and the query, so two threads asking for the same
        /// uncached table run the query only once.
        /// </summary>
        private DataTable GetSchemaColumns(SqlConnection cnn, AdoTableInfo table) {
            lock( TableColumnsCache ) {
                string cachekey = GetTableCacheKey( table );
                // The cache key comes from GetTableCacheKey, but the query below matches on the
                // full name with its postfix.
                if( !TableColumnsCache.TryGetValue( cachekey, out DataTable result ) ) {
                    SqlCommand cmd = cnn.CreateCommand();
                    cmd.CommandText = GetColumnsSql();
                    cmd.Parameters.AddWithValue( "@CATALOG", table.Catalog );
                    cmd.Parameters.AddWithValue( "@SCHEMA", table.Schema );
                    cmd.Parameters.AddWithValue( "@TABLE_NAME", table.Name + table.Postfix );

                    var adapter = new SqlDataAdapter( cmd );
                    result = new DataTable( cachekey );
                    adapter.Fill( result );
                    TableColumnsCache.Add( cachekey, result );
                    return result;
                } else
                    return result;
            }
        }
        /// <summary>
        /// DataTypes metadata is read once per database name and then shared by all instances.
        /// </summary>
        private DataTable GetDataTypes(SqlConnection cnn) {
            lock( DataTypeCache ) {
                string cacheKey = cnn.Database;
                if( !DataTypeCache.TryGetValue( cacheKey, out DataTable result ) ) {
                    result = cnn.GetSchema( System.Data.Common.DbMetaDataCollectionNames.DataTypes );
                    DataTypeCache.Add( cacheKey, result );
                    return result;
                } else
                    return result;
            }
        }
        /// <summary>
        /// Returns column rows for user tables ('U') and views ('V'). DATA_TYPE is the system type
        /// name, or the user type name from sys.types when type_name returns null. The catalog,
        /// schema and table name are bound as parameters by GetSchemaColumns.
        /// </summary>
        string GetColumnsSql() {
            return @"SELECT
	                    o.object_id	AS OBJECT_ID,
	                    DB_NAME() AS TABLE_CATALOG,
	                    SCHEMA_NAME(o.schema_id) AS TABLE_SCHEMA,
	                    o.name AS TABLE_NAME,
	                    c.name AS COLUMN_NAME,
	                    (SELECT ORDINAL_POSITION FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = o.name and COLUMN_NAME=c.name AND TABLE_SCHEMA = Schema_name(o.schema_id)) AS ORDINAL_POSITION,
	                    convert(varchar(3), CASE c.is_nullable WHEN 1 THEN 'YES' ELSE 'NO' END) AS IS_NULLABLE,
	                    ISNULL(type_name(c.system_type_id), t.name)	AS DATA_TYPE
                    FROM sys.objects o 
                    INNER JOIN sys.columns c ON
			             c.object_id = o.object_id and
			             o.type in ('U', 'V')  -- limit columns to tables and views
	                LEFT JOIN sys.types t ON 
                        c.user_type_id = t.user_type_id
                    WHERE DB_NAME()	= @CATALOG AND
                          SCHEMA_NAME(o.schema_id)= @SCHEMA AND
                          o.name = @TABLE_NAME  
                    ORDER BY TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME, IS_NULLABLE";
        }
        /// <summary>
        /// Names with at most one '$' are used as they are. With more, the key keeps only the last
        /// two '$' parts when the last part parses as a Guid, so "a$b$g" with a Guid g gives "b$g".
        /// A schema dbo in catalog Shop and the name Orders give "Shop.dbo.Orders".
        /// </summary>
        string GetTableCacheKey(AdoTableInfo table) {
            string tableName = "";
            if( table.Name.Count(x => x == '$') <= 1 )
                tableName = table.Name;
            else{
                string[] items = table.Name.Split('$');
                if( Guid.TryParse(items[items.Length -1], out _) == true )
                    tableName = $"{items[items.Length - 2]}${items[items.Length - 1]}";
                else
                    tableName = table.Name;
            }
            return $"{table.Catalog}.{table.Schema}.{tableName}";
        }

        /// <summary>
        /// Runs when a table raises IndexesRequested, and appends one Index per index id to
        /// e.Items. Consecutive rows with the same Id are grouped, which works because the query
        /// orders by index id.
        /// </summary>
        protected virtual void Table_IndexesRequested(object sender, ItemsRequestedEventArgs<List<Index>> e) {
            var query = BuildSqlIndexQuery( (AdoTableInfo) sender );

            using( Impersonator.Impersonate() ) {
                using( var connection = (SqlConnection) CreateConnection() ) {
                    OpenConnection( connection );
                    using( var cmd = connection.CreateCommand() ) {
                        TelrirexLogger.Instance.Log( () => query );
                        ReportQueryProgress( QueryProgressType.SqlQuery , query );
                        cmd.CommandText = query;
                        using( var reader = cmd.ExecuteReader() ) {
                            var indexesInfo = reader;

                            // int.MinValue marks that no row has been read yet, and the first
                            // row's Id replaces it.
                            int indexId = int.MinValue;
                            bool isClustered = false;
                            List<string> columns = new List<string>();
                            while( indexesInfo.Read() ) {
                                var currentId = (int) indexesInfo[ "Id" ];
                                if( indexId == int.MinValue )
                                    indexId = currentId;

                                // A new Id closes the previous index: its columns are added as an
                                // Index and the collection is reset.
                                if( currentId != indexId ) {
                                    e.Items.Add( new Index( columns.ToArray() , isClustered ) );
                                    indexId = currentId;
                                    columns = new List<string>();
                                    isClustered = false;
                                }

                                // In sys.indexes, type 1 means clustered. The value is assigned on
                                // every row, so the index's last row decides it.
                                isClustered = (byte) indexesInfo[ "Type" ] == 1;
                                columns.Add( (string) indexesInfo[ "ColumnName" ] );
                            }
                            // The last group is flushed after the loop. With no rows at all,
                            // nothing is added.
                            if( columns.Count > 0 )
                                e.Items.Add( new Index( columns.ToArray() , isClustered ) );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new table on each call and fills it from the OLE DB statistics schema rowset
        /// over the interop connection. Any exception leaves loadStatisticsTable false, including a
        /// duplicate key on the three-column primary key.
        /// </summary>
        bool TryLoadStatisticsTable() {
            myStatisticsTable = new DataTable();
            try {
                DataColumn catalog = myStatisticsTable.Columns.Add( CatalogNameColumn );
                DataColumn schema = myStatisticsTable.Columns.Add( SchemaNameColumn );
                DataColumn table = myStatisticsTable.Columns.Add( TableNameColumn );
                myStatisticsTable.Columns.Add( RecordCountColumn );
                myStatisticsTable.PrimaryKey = new[] { catalog , schema , table };

                using( var connection = GetInteropConnection() ) {
                    // The returned array is indexed [field, row], so the loop walks its second
                    // dimension and copies fields 0 to 3 of each row into the four columns in
                    // order.
                    object[,] rows = connection.GetSchemaRows( SchemaEnum.adSchemaStatistics , null , null );
                    for( int i = 0 ; i < rows.GetLength( 1 ) ; i++ ) {
                        var items = new object[4];
                        for( int j = 0 ; j < 4 ; j++ ) {
                            items[j] = rows[j,i];
                        }
                        myStatisticsTable.Rows.Add( items );
                    }
                }
            }
            catch {
                loadStatisticsTable = false;
                return loadStatisticsTable;
            }

            loadStatisticsTable = true;
            return loadStatisticsTable;
        }
    }
}
