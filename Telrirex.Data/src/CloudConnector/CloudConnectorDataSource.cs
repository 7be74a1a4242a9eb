/*
 * Implements a SQL data source that reaches its data through a cloud connector connection composed
 * from a host, a port and an authentication flag. Almost every operation impersonates, opens a new
 * connection from CreateConnection, runs one query or schema request and disposes the connection
 * before returning. Tables are read from the connection's Views schema collection, fields from its
 * Columns collection with type codes looked up in the DataTypes collection, and indexes from an
 * index query built by the base class. Query text for values, counts and sums comes from the
 * SqlQuery builders, and a DbException from running it is rewrapped as DataProviderException.
 * Public helpers test the connection, log out before reconnecting, and list business dataviews and
 * their fields.
 */
using Telrirex.Data.Ado;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.CloudConnector;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using SelviZa.Stelvio.Auth.Client;
using SelviZa.Stelvio.Reporting.GrpcClient;
using Index = Telrirex.Data.Ado.Index;
namespace Telrirex.Data.CloudConnector
{
    internal class CloudConnectorDataSource : SqlDataSource
    {
        #region constants

        /// <summary>
        /// Used only as names for the DataTables the business view methods return; the queries
        /// spell their table names out inline.
        /// </summary>
        private const string BizViewViewsTable = "dis.physical_dataviews";
        private const string BizViewFieldsTable = "dis.physical_dataview_fields";

        #endregion

        #region properties

        /// <summary>
        /// Set once in the constructor from the info object and copied into each connection string
        /// builder made by the ConnectionString property.
        /// </summary>
        private string Host { get; set; }
        private string Port { get; set; }

        private CloudConnectorConnectionStringBuilder _ConnectionString;
        public CloudConnectorConnectionStringBuilder ConnectionString
        {
            get
            {
                // The builder is created lazily and rebuilt whenever its host or port is empty, so
                // a read made before the constructor assigns Host and Port does not stick; once
                // both are set, the same builder is reused.
                if (_ConnectionString == null || string.IsNullOrEmpty(_ConnectionString.Host) ||
                    string.IsNullOrEmpty(_ConnectionString.Port))
                    _ConnectionString = new CloudConnectorConnectionStringBuilder { Host = Host, Port = Port, Authenticate = Authenticate };
                return _ConnectionString;
            }
            private set
            {
                if (_ConnectionString == value)
                    return;
                _ConnectionString = new CloudConnectorConnectionStringBuilder
                {
                    Host = Host,
                    Port = Port,
                    Authenticate = Authenticate
                };
            }
        }
        #endregion

        #region constructors

        /// <summary>
        /// Builds the SQL schema from the info's case-sensitivity and no-lock settings and hands
        /// off to the protected constructor.
        /// </summary>
        public CloudConnectorDataSource(CloudConnectorDataSourceInfo info)
            : this(info, new SqlDataSourceSchema((bool)info.CaseSensitiveSchema, info.UseNoLockHint))
        {
        }

        /// <summary>
        /// Defaults to true and is copied into each builder the ConnectionString property creates.
        /// </summary>
        private bool Authenticate { get; set; } = true;

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        protected CloudConnectorDataSource(CloudConnectorDataSourceInfo info, SqlDataSourceSchema schema)
            : base(info, schema)
        {


            // Host and Port must be assigned before ConnectionString is read on the next step,
            // otherwise the composed string would lack them.
            Host = info.HostName;
            Port = info.PortNumber;

            // Writes the composed string back into the info object, so its stored ADO connection
            // string carries the same host, port and authentication setting.
            info.AdoConnectionString.Value = ConnectionString.ConnectionString;

            //enables TLS 1.2 and TLS 1.3 for cloud broker connections as well.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls13;
        }

        #endregion

        #region methods

        /// <summary>
        /// Validates host and port by parsing the current connection string into a fresh builder,
        /// then opens a connection and runs SELECT 1 through the adapter. Nothing is caught, so a
        /// validation, connection or query failure propagates and the method only ever returns
        /// true.
        /// </summary>
        public bool TestConnection()
        {
            var connectionString = new CloudConnectorConnectionStringBuilder() { ConnectionString = ConnectionString.ConnectionString };

            if (string.IsNullOrWhiteSpace(connectionString.Host))
                throw new ArgumentException(StringResources.HostNameCannotBeEmptyMessage);
            if (string.IsNullOrWhiteSpace(connectionString.Port))
                throw new ArgumentException(StringResources.PortNumberMissingMessage);
            // The parsed port serves only as a numeric check; a value such as "80a" is rejected
            // here.
            if (!int.TryParse(connectionString.Port, out int port))
                throw new ArgumentException(StringResources.PortMustBeNumericMessage);

            var dataTable = new DataTable();
            using (Impersonator.Impersonate())
                using (var connection = CreateConnection())
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = @"
							SELECT 1";
                        // The filled table is not read afterwards; filling it makes the query run
                        // end to end.
                        var adapter = new CloudConnectorDataAdapter(command);
                        adapter.Fill(dataTable);
                    }
                    return true;
                }
        }
        /// <summary>
        /// Repeats TestConnection's validation inside a try, calls Logout for the host, port and
        /// trust store, then opens a new connection and requests the Views schema.
        /// </summary>
        public bool ForceCloudConnectorAuthentication()
        {
            try
            {
                var connectionString = new CloudConnectorConnectionStringBuilder() { ConnectionString = ConnectionString.ConnectionString };
                if (string.IsNullOrWhiteSpace(connectionString.Host))
                    throw new ArgumentException(StringResources.HostNameCannotBeEmptyMessage);
                if (string.IsNullOrWhiteSpace(connectionString.Port))
                    throw new ArgumentException(StringResources.PortNumberMissingMessage);
                if (!int.TryParse(connectionString.Port, out int port))
                    throw new ArgumentException(StringResources.PortMustBeNumericMessage);
                GrpcGetAuthToken.Logout(connectionString.Host, port, connectionString.TrustStore);
                using (Impersonator.Impersonate())
                    using (var connection = CreateConnection())
                    {
                        connection.Open();
                        // The schema result is not inspected; success means only that opening the
                        // connection and the schema request did not throw.
                        var result = connection.GetSchema("Views");
                        //at least views are accessible
                        return true;
                    };
            }
            catch (Exception e)
            {
                // Every exception, including the argument errors above, is written to the console,
                // shown in a message box and turned into a false result instead of being rethrown.
                Console.WriteLine(e);
                MessageBox.Show("Connection not successful, " + e.Message + " ");
                return false;
            }
        }
        /// <summary>
        /// Only DbException is rewrapped as DataProviderException, keeping its message and inner
        /// exception; other exceptions pass through unchanged.
        /// </summary>
        protected override void OpenConnection(DbConnection connection)
        {
            try
            {
                connection.Open();
            }
            catch (DbException e)
            {
                throw new DataProviderException(e.Message, e);
            }
        }

        protected override IDataReader OpenReader(string query)
        {
            IDataReader result;
            using (Impersonator.Impersonate())
                using (var connection = CreateConnection())
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = query;
                        try
                        {
                            result = command.ExecuteReader();
                            // FieldCount is read inside the try so that a DbException it raises is
                            // rewrapped the same way as one from ExecuteReader.
                            var fieldCount = result.FieldCount;
                        }
                        catch (DbException e)
                        {
                            throw new DataProviderException(e.Message, e);
                        }
                    };
                }
            return result;
        }

        /// <summary>
        /// Decides which fields are read, whether DISTINCT is used and which limit goes to the
        /// query builder, and reports the first two choices through the out parameters.
        /// </summary>
        protected override string QueryRecordsString(ILimitableQuery query, bool selectAll, out bool distinct, out bool recordKeys)
        {
            recordKeys = false;
            var table = AdoSchema.Tables[query.Table];
            FieldCollection fields = query.Fields;
            // When not selecting all columns and UseRecordKey agrees, the table's primary key
            // replaces the requested fields and recordKeys is set, which is passed on to the
            // builder and the caller.
            if (!selectAll)
                if (UseRecordKey(table, query.Fields))
                {
                    fields = table.PrimaryKey;
                    recordKeys = true;
                }
            // fields that are used by a link filter
            var linkFieldsToAppendOrderBy = new List<string>
                (from field in fields
                 from linkFilter in query.LinkFilters
                 where linkFilter.ContainsLinkField(field)
                 select field);

            // start with query fields that aren't link fields
            var sortFields = fields.Except(linkFieldsToAppendOrderBy).ToList();

            // DISTINCT can only apply to value reads that neither select all columns nor keep
            // duplicates; with recordKeys true, for example, distinct stays false whatever
            // UseDistinct returns.
            var distinctApplicable = !recordKeys && !selectAll && !query.IncludeDuplicates;
            // figure out if we need to put a DISTINCT statement and an ORDER BY
            distinct = UseDistinct(table, query.SortFields, sortFields, linkFieldsToAppendOrderBy, query.JoinTables) && distinctApplicable;

            // add sort to ORDER BY if necessary
            if (query.ApplyDefaultSort)
                AppendSortFields(table, query.SortFields, sortFields, query.JoinTables);

            // The builder receives query.Limit when DISTINCT is used or cannot apply, and 0 when
            // DISTINCT could apply but was not chosen; for example IncludeDuplicates true passes
            // the limit, while a plain read with UseDistinct false passes 0.
            return SqlQuery.BuildValueQuery(AdoSchema, query, distinct || !distinctApplicable ? query.Limit : 0, distinct, recordKeys);
        }

        /// <summary>
        /// Builds the value query with selectAll false, logs it and reports progress before running
        /// it on a new connection.
        /// </summary>
        protected override object[] QueryValues(ILimitableQuery query)
        {
            bool distinct, recordKeys;
            var queryString = QueryRecordsString(query, false, out distinct, out recordKeys);
            var table = AdoSchema.Tables[query.Table];
            if (table.PrimaryKey.Count > 0)
                ContainsPrimaryKeyFields(table, query.Fields);
            JetLogger.Instance.Log(() => queryString);
            ReportQueryProgress(QueryProgressType.SqlQuery, queryString);

            using (Impersonator.Impersonate())
                using (var connection = CreateConnection())
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = queryString;
                        using (var reader = command.ExecuteReader())
                        {
                            // An empty result returns an empty array without calling ReadValues;
                            // otherwise ReadValues gets the reader, the query's table and
                            // query.Limit.
                            return
                                reader.HasRows
                                    ? ReadValues(reader, query.Table, query.Limit, false)
                                    : new object[0];
                        }
                    };
                }
        }

        protected override int QueryCount(ITableQuery query)
        {
            using (Impersonator.Impersonate())
                using (var connection = CreateConnection())
                {
                    connection.Open();
                    var command = connection.CreateCommand();
                    using (command)
                    {
                        int result = 0;
                        // CommandText is still empty here, so the log and progress report hold no
                        // SQL; the count query itself is set on the command below.
                        JetLogger.Instance.Log(() => command.CommandText);
                        ReportQueryProgress(QueryProgressType.SqlQuery, command.CommandText);
                        // Building and running the count query both sit inside the try, so a
                        // DbException from either is rewrapped as DataProviderException.
                        try
                        {
                            command.CommandText = SqlQuery.BuildCountQuery(AdoSchema, query);
                            var reader = command.ExecuteReader();
                            object value = null;

                            // Every row is read and the first column of the last row wins; a
                            // result with no columns, no rows, or a null or DBNull value leaves
                            // the count at 0.
                            if (reader.FieldCount > 0)
                                while (reader.Read())
                                    value = reader.GetValue(0);

                            // Convert.ToInt32 throws OverflowException for a count above
                            // Int32.MaxValue, and that exception is not rewrapped because the
                            // catch handles only DbException.
                            if (value != null && !value.Equals(DBNull.Value))
                                result = Convert.ToInt32(value);
                        }
                        catch (DbException e)
                        {
                            throw new DataProviderException(e.Message, e);
                        }

                        return result;
                    }
                }
        }

        /// <summary>
        /// Mirrors QueryCount with a sum query and returns the value as a double.
        /// </summary>
        protected override double QuerySum(IListQuery query)
        {
            using (Impersonator.Impersonate())
            using (var connection = CreateConnection())
            {
                connection.Open();
                var command = connection.CreateCommand();
                using (command)
                {
                    double value = 0;
                    JetLogger.Instance.Log(() => command.CommandText);
                    // As in QueryCount, the progress report receives CommandText before the sum
                    // query is assigned below.
                    ReportQueryProgress(QueryProgressType.SqlQuery, command.CommandText);
                    try
                    {
                        command.CommandText = SqlQuery.BuildSumQuery(AdoSchema, query, false);
                        var reader = command.ExecuteReader();
                        object sumValue = null;

                        // The first column of the last row is kept; no columns, no rows, null or
                        // DBNull give 0.
                        if (reader.FieldCount > 0)
                            while (reader.Read())
                                sumValue = reader.GetValue(0);

                        if (sumValue != null && !sumValue.Equals(DBNull.Value))
                            value = Convert.ToDouble(sumValue);
                    }
                    catch (DbException e)
                    {
                        throw new DataProviderException(e.Message, e);
                    }

                    return value;
                }
            }
        }
        #endregion

        #region reportingmethods
        /// <summary>
        /// Returns the id, description and name of every dataview row, unfiltered and with no ORDER
        /// BY, in a DataTable named after that table.
        /// </summary>
        public DataTable GetBizViewViews()
        {
            var dataTable = new DataTable(BizViewViewsTable);
            using (Impersonator.Impersonate())
                using (var connection = CreateConnection())
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = @"
					Select dataview_id, descr, dataview_name
					From dis.physical_dataviews";
                        var adapter = new CloudConnectorDataAdapter(command);
                        adapter.Fill(dataTable);
                        return dataTable;
                    }
                }
        }
        /// <summary>
        /// Returns the id and description of each field belonging to the named dataview, matching
        /// fields to views on both dataview id and client id, sorted by description.
        /// </summary>
        public DataTable GetBizViewFields(string dataViewName)
        {
            try
            {
                var dataTable = new DataTable(BizViewFieldsTable);
                using (Impersonator.Impersonate())
                    using (var connection = CreateConnection())
                    {
                        connection.Open();
                        using (var command = connection.CreateCommand())
                        {
                            // Single quotes in the name are doubled to keep it inside the SQL
                            // string literal, so a'b becomes 'a''b'; a null name concatenates as
                            // an empty string, giving the literal ''.
                            command.CommandText = @"
						Select fields.field_id, fields.descr
						From dis.physical_dataview_fields fields
							Join dis.physical_dataviews views
								On fields.dataview_id = views.dataview_id
								And fields.client_id = views.client_id
						Where views.dataview_name = '" + dataViewName?.Replace("'", "''") + "'";
                            var adapter = new CloudConnectorDataAdapter(command);
                            adapter.Fill(dataTable);
                            // Sorting the default view and copying it with ToTable yields a new
                            // table whose rows are stored in ascending description order.
                            dataTable.DefaultView.Sort = "descr asc";
                            dataTable = dataTable.DefaultView.ToTable();
                            return dataTable;
                        }
                    }
            }
            catch (Exception e)
            {
                // Any exception from connecting, querying or sorting is rewrapped as
                // BelroTiaException with the same message and the original as inner exception.
                throw new BelroTiaException(e.Message, e);
            }
        }

        /// <summary>
        /// Opens a connection and requests the default schema collection without returning it, so a
        /// connection or schema error surfaces as an exception.
        /// </summary>
        public void GetSchema(string tableName)
        {
            using (Impersonator.Impersonate())
                using (var connection = CreateConnection())
                {
                    connection.Open();
                    var result = connection.GetSchema();
                }
        }
        #endregion

        /// <summary>
        /// Each call returns a new connection from the current connection string; every caller in
        /// this class opens it itself and disposes it through a using block.
        /// </summary>
        protected override DbConnection CreateConnection()
        {
            return new CloudConnectorConnection(ConnectionString.ConnectionString);
        }

        protected override IEnumerator<AdoTableInfo> LoadTables(GetObjectCaptionDelegate getObjectCaption)
        {
            // Record counts are wanted when empty tables are hidden or when counts are displayed.
            var loadTableRecordCount = Info.DisplayEmptyTables == false || Info.DisplayRecordCount;

            using (Impersonator.Impersonate())
                using (var connection = CreateConnection())
                {

                    connection.Open();
                    // The comparer follows the flag: a case-sensitive schema gets the case-sensitive
                    // comparer.
                    var tables = new Dictionary<string, AdoTableInfo>(Info.CaseSensitiveSchema ? StringComparer.CurrentCulture : StringComparer.CurrentCultureIgnoreCase);
                    // Tables come from the Views schema collection, so each view is listed as a
                    // table and marked physical.
                    foreach (DataRow row in connection.GetSchema(SqlClientMetaDataCollectionNames.Views).Rows)
                    {
                        uint? recordCount = null;
                        var name = row[TableNameColumn] as string;
                        var isPhysical = true;

                        // ShouldLoadTable filters by name before any other column of the row is
                        // read.
                        if (!ShouldLoadTable(name, isPhysical))
                            continue;

                        var database = row[CatalogNameColumn] as string;
                        var schema = row[SchemaNameColumn] as string;

                        if (loadTableRecordCount && !isPhysical)
                            loadTableRecordCount = TryLoadRecordCount(database, schema, name, ref recordCount);

                        string postfix;
                        // RemovePostfix strips a suffix from the name; the bare name keys the
                        // dictionary and the caption lookup, while the suffix is stored on the
                        // table.
                        name = RemovePostfix(name, out postfix);
                        var caption = getObjectCaption(name);
                        var table = new AdoTableInfo(name, caption, database, schema, Info.CaseSensitiveSchema, isPhysical, recordCount)
                        { Postfix = postfix };
                        // The base class's handler is subscribed explicitly, so index requests for
                        // these tables go to that implementation rather than to the
                        // Table_IndexesRequested override below.
                        table.IndexesRequested += base.Table_IndexesRequested;
                        AdoTableInfo existingTable;
                        // Names that collide under the chosen comparer, such as names differing
                        // only in case when the schema is case-insensitive, go to
                        // ShouldOverwriteTable: the new table replaces the stored one only when it
                        // returns true, otherwise the first one stays.
                        if (tables.TryGetValue(table.Name, out existingTable))
                        {
                            if (ShouldOverwriteTable(existingTable, table))
                            {
                                tables.Remove(table.Name);
                                tables.Add(table.Name, table);
                            }
                        }
                        else
                        {
                            tables.Add(table.Name, table);
                        }
                    }
                    // This method is not an iterator, so the dictionary is complete before the
                    // connection is disposed and the returned enumerator needs no open connection.
                    return tables.Values.GetEnumerator();
                }
        }

        /// <summary>
        /// Unlike LoadTables this is an iterator: the connection opens on the first MoveNext and
        /// stays open until enumeration ends or the enumerator is disposed.
        /// </summary>
        protected override IEnumerator<FieldInfo> LoadFields(AdoTableInfo table, GetObjectCaptionDelegate getObjectCaption)
        {
            using (Impersonator.Impersonate())
                using (var connection = CreateConnection())
                {
                    connection.Open();
                    // Columns are requested with the table name as the first restriction value,
                    // and the DataTypes collection is loaded once for all columns.
                    var columns = connection.GetSchema(SqlClientMetaDataCollectionNames.Columns, new[] { table.Name });
                    var typeTable = connection.GetSchema(DbMetaDataCollectionNames.DataTypes);

                    foreach (DataRow columnRow in columns.Rows)
                    {
                        var fieldName = columnRow[FieldNameColumn] as string;

                        if (!ShouldLoadField(fieldName))
                            continue;

                        var dataType = columnRow[FieldTypeColumn] as string;
                        int type;

                        // The type name is looked up in the DataTypes collection; the first match
                        // supplies the provider type code, and an unknown name falls back to
                        // SqlDbType.Udt's hash code, which for this enum is its integer value.
                        typeTable.DefaultView.RowFilter = $"{FieldTypeNameColumn} = '{dataType}'";
                        if (typeTable.DefaultView.Count > 0)
                            type = (int)typeTable.DefaultView[0][ProviderFieldTypeColumn];
                        else
                            type = SqlDbType.Udt.GetHashCode();

                        var caption = getObjectCaption(fieldName);
                        // Each field is yielded as soon as it is built, so callers receive fields
                        // while the connection is still open.
                        yield return new FieldInfo(fieldName, caption, type, Info.CaseSensitiveSchema);
                    }
                }
        }

        /// <summary>
        /// Fills e.Items with the table's fields, giving each one a caption from the friendly field
        /// map, the configured display format and its favorite flag.
        /// </summary>
        protected override void HandleFieldsRequested(object sender, ItemsRequestedEventArgs<List<FieldInfo>> e)
        {
            var table = sender as AdoTableInfo;
            // Only an AdoTableInfo sender is accepted; any other sender, or null, throws
            // ArgumentException.
            if (table == null)
                throw new ArgumentException("A Jet.Data.Ado.AdoTableInfo object was expected.", "sender");

            using (Impersonator.Impersonate())
                using (var fieldMap = GetFriendlyFieldMap(table.Name))
                {
                    // Because LoadFields is an iterator, the caption lambda and fieldMap are used
                    // during the loop below, while the using block still holds fieldMap open.
                    var fieldEnumerator = LoadFields(table, fieldName => GetObjectCaption(fieldMap, "FPN", "FFN", fieldName));
                    while (fieldEnumerator.MoveNext())
                    {
                        var field = fieldEnumerator.Current;
                        field.DisplayFormat = Info.FriendlyNameDisplayFormat;
                        field.IsFavorite = this.IsFavorite(table, field);
                        e.Items.Add(field);
                    }
                }
        }

        /// <summary>
        /// Returns the caption from the map row whose name column equals the object name, or the
        /// object name itself when friendly names are off, the map is null or no row matches; for
        /// example, with FriendlyNames false, "qty" comes back as "qty".
        /// </summary>
        private string GetObjectCaption(DataView map, string nameField, string captionField, string objectName)
        {
            if (Info.FriendlyNames && map != null)
                try
                {
                    // RowFilter is replaced on each call, so the shared map view keeps the filter
                    // of the last lookup.
                    map.RowFilter = $"{nameField} = '{objectName}'";
                    if (map.Count > 0)
                        return map[0][captionField].ToString();
                }
                catch (DbException)
                {
                    // some databases (such as SQLite) deal with System.Data.DataView.RowFilter by throwing exceptions. Just deal with it.
                }

            return objectName;

        }

        protected override bool TryGetSqlVersion(out int version)
        {
            // Reports the fixed version value 15 and success without contacting the server.
            version = 15;
            return true;
        }

        /// <summary>
        /// Builds indexes for the sender table from the base class's index query, grouping
        /// consecutive rows with the same Id into one Index each.
        /// </summary>
        protected override void Table_IndexesRequested(object sender, ItemsRequestedEventArgs<List<Index>> e)
        {
            var query = BuildSqlIndexQuery((AdoTableInfo)sender);
            using (Impersonator.Impersonate())
                using (var connection = CreateConnection())
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        JetLogger.Instance.Log(() => query);
                        ReportQueryProgress(QueryProgressType.SqlQuery, query);
                        command.CommandText = query;
                        using (var reader = command.ExecuteReader())
                        {
                            // Int32.MinValue marks that no index has been started yet; the first
                            // row adopts its own Id.
                            var indexId = Int32.MinValue;
                            bool unique = false;
                            var currentIndexFields = new List<String>();

                            while (reader.Read())
                            {
                                int id = (int)reader["Id"];
                                if (indexId == Int32.MinValue)
                                    indexId = id;


                                // A change of Id closes the current index, so rows must arrive
                                // ordered by Id: Ids 5, 5, 7 give two indexes, while 5, 7, 5 would
                                // give three.
                                if (id != indexId)
                                {
                                    e.Items.Add(new Index(currentIndexFields.ToArray(), unique));
                                    indexId = id;
                                    currentIndexFields = new List<string>();
                                    unique = false;
                                }

                                // Uniqueness is overwritten on every row, so the Type of the last
                                // row in each group decides it; a Type of 1 sets it.
                                unique = (byte)reader["Type"] == 1;

                                currentIndexFields.Add((String)reader["ColumnName"]);
                            }

                            // Emits the final group after the loop; a result with no rows adds no
                            // index.
                            if (currentIndexFields.Count > 0)
                                e.Items.Add(new Index(currentIndexFields.ToArray(), unique));
                        }
                    }
                }
        }

        /// <summary>
        /// Reports the single column row_id as the primary key for every table, without querying
        /// the database.
        /// </summary>
        protected override IEnumerator<string> LoadPrimaryKey(AdoTableInfo table)
        {
            yield return "row_id";
        }

    }
}
