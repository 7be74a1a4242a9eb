namespace Telrirex.Data.Ado
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Telrirex.Data.Shared;
    using Telrirex.Data.Shared.Ado;
    using GartaDex;

    /// <summary>
    /// Warehouse data source.
    /// </summary>
    /// <seealso cref="Jet.Data.Ado.WarehouseDataSourceBase" />
    internal class WarehouseDataSource : WarehouseDataSourceBase
    {
        /// <summary>View Primary key.</summary>
        private const string ViewPrimaryKey = "DW_Id";
        /// <summary>My connection string.</summary>
        private string myConnectionString;

        /// <summary>Gets warehouse information.</summary>
        /// <value>Warehouse information.</value>
        private WarehouseDataSourceInfo WarehouseInfo
        {
            // Assumes the base stored a WarehouseDataSourceInfo; the cast throws
            // InvalidCastException for any other info type.
            get { return (WarehouseDataSourceInfo)Info; }
        }

        /// <summary>Initializes a new instance of the <see cref="WarehouseDataSource"/> class.</summary>
        /// <param name="info">The warehouse information.</param>
        public WarehouseDataSource(WarehouseDataSourceInfo info)
            : base(info)
        {
        }

        /// <summary>Gets the connection string.</summary>
        /// <value>The connection string.</value>
        protected override string ConnectionString
        {
            get
            {
                // The string is built once and cached, so later changes to the warehouse info are
                // not picked up by this instance.
                if (this.myConnectionString != null) return this.myConnectionString;
                var builder = AdoConnectionString.BuildSqlConnectionString(this.WarehouseInfo.Server.Value, this.WarehouseInfo.Database.Value, 
                    this.WarehouseInfo.WindowsAuthentication, this.WarehouseInfo.UserId.Value, this.WarehouseInfo.Password.Value, 
                    null,
                    this.WarehouseInfo.SqlAuthenticationMethodType.Value);
                this.myConnectionString = new AdoConnectionString(builder).ToProviderSpecific();
                return this.myConnectionString;
            }
        }

        /// <summary>Gets a new interop connection (for use in the query rewrite rules while the data source is in use by the SQL parser).</summary>
        /// <returns>The interop connection.</returns>
        protected override AdoDataSource.AdoInteropConnection GetInteropConnection()
        {
            // Builds a separate connection each call instead of reusing the cached string, so the
            // interop connection does not share state with the connection the parser is using.
            var builder = AdoConnectionString.BuildSqlConnectionString(this.WarehouseInfo.Server.Value, this.WarehouseInfo.Database.Value, 
                this.WarehouseInfo.WindowsAuthentication, this.WarehouseInfo.UserId.Value, this.WarehouseInfo.Password.Value,
                null, 
                this.WarehouseInfo.SqlAuthenticationMethodType.Value
            );
            return new AdoInteropConnection(builder);
        }

        /// <summary>Load primary key.</summary>
        /// <param name="table">The table.</param>
        /// <returns>An enumerator that allows foreach to be used to process load primary keys in this collection.</returns>
        protected override IEnumerator<string> LoadPrimaryKey(AdoTableInfo table)
        {
            // The view key is offered only when the base reports no key fields, so a real primary
            // key is never mixed with DW_Id.
            int keyFieldCount = 0;
            IEnumerator<string> keyFieldEnumerator = base.LoadPrimaryKey(table);
            while (keyFieldEnumerator.MoveNext())
            {
                keyFieldCount++;
                yield return keyFieldEnumerator.Current;
            }
            // Views carry no declared key; a DW_Id column, when present, stands in as a
            // single-field key.
            if ((keyFieldCount == 0) && (table.Fields.Contains(ViewPrimaryKey)))
            {
                yield return ViewPrimaryKey;
            }
        }

        /// <summary>Executes the drilldown query operation.</summary>
        /// <param name="query">The query.</param>
        /// <param name="queryStringInfo">Information describing the query string.</param>
        /// <returns>A System.Data.DataTable.</returns>
        public DataTable ExecuteDrilldownQuery(QueryInfo query, AdoQueryStringInfo queryStringInfo = null)
        {
            // Switching the result type makes ExecuteQuery return the SQL text rather than run it,
            // so it can be read row by row here.
            query.ResultType = ResultTypes.QueryString;
            string queryString = this.ExecuteQuery(query) as string;
            int recordCount = 0;
            TableInfo table;
            // Table stays null when the schema has no such table; captions and typed columns are
            // then skipped.
            this.Schema.Tables.TryGetSchemaObject(query.Table, out table);
            var result = new DataTable(query.Table);
            using (Impersonator.Impersonate())
            {
                using (var command = this.CreateCommand())
                {
                    command.CommandText = queryString;

                    IDataReader reader = null;
                    try
                    {
                        reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            var recordData = new object[reader.FieldCount];
                            reader.GetValues(recordData);
                            // Captions are swapped into the row before it is added, so a caption
                            // column must already be typed as string by AddDataColumns.
                            if (table != null)
                            {
                                LoadValueCaptions(reader, recordData, table);
                            }
                            lock (result)
                            {
                                // Columns are added lazily from the first row, because field names
                                // and types are only known once the reader is open.
                                if (result.Columns.Count < reader.FieldCount)
                                {
                                    AddDataColumns(reader, table, query, result);
                                }
                                result.Rows.Add(recordData);
                                ++recordCount;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // On any failure the partial rows are dropped and the exception is
                        // rethrown, so callers receive the error rather than an empty table.
                        if (reader != null)
                        {
                            reader.Close();
                        }
                        result.Clear();
                        GC.Collect();
                        throw;
                    }
                    finally
                    {
                        if (reader != null)
                        {
                            reader.Dispose();
                        }
                    }
                }
            }

            // With no rows read, no columns were created; schema captions are used as column
            // headers so the result still has a shape.
            if ((recordCount == 0) && (table != null))
            {
                this.AddColumns(result, table);
            }
            return result;
        }

        /// <inheritdoc />
        public override void Open()
        {
            // Fails early with a specific exception instead of letting the connection attempt fail
            // with an empty server name.
            if (string.IsNullOrEmpty(this.WarehouseInfo.Server))
            {
                throw new InvalidWarehouseDataSourceServerInfoException();
            }
            base.Open();
        }

        /// <summary>Adds the columns.</summary>
        /// <param name="dataTable">The data table.</param>
        /// <param name="table">The table.</param>
        private void AddColumns(DataTable dataTable, TableInfo table)
        {
            lock (dataTable)
            {
                // Columns are added by caption with the default string type; a table missing from
                // the schema would make this throw.
                table.Fields.ToList().ForEach(field => dataTable.Columns.Add(field.Caption));
            }
        }

        /// <summary>Adds the data columns.</summary>
        /// <param name="reader">The reader.</param>
        /// <param name="table">The table.</param>
        /// <param name="query">The query.</param>
        /// <param name="dataTable">The data table.</param>
        private void AddDataColumns(IDataReader reader, TableInfo table, QueryInfo query, DataTable dataTable)
        {
            // Every reader column gets a column; a matching schema field only adjusts its type.
            for (int i = 0; i < reader.FieldCount; i++)
            {
                var columnName = reader.GetName(i);
                if (string.IsNullOrEmpty(columnName))
                {
                    // some .net sql data readers report a blank column name 
                    // so make one up
                    columnName = query.Fields[i];
                }
                var columnType = reader.GetFieldType(i);
                FieldInfo field;
                if ((table != null) && table.Fields.TryGetSchemaObject(columnName, out field))
                {
                    // most stored procedures pass valuecaptions as numeric codes
                    // so we adjust the type here so therir displayed correctly
                    // and not as a raw value of the enumeration
                    if (field.HasValueCaptions)
                    {
                        // A coded field receives caption text in place of its number, so its
                        // column must hold strings.
                        columnType = typeof(string);
                    }
                }
                // Guards against a name returned twice by the reader, which would otherwise
                // make Columns.Add throw.
                if (!dataTable.Columns.Contains(columnName))
                {
                    dataTable.Columns.Add(new DataColumn(columnName, columnType));
                }
            }
        }

        /// <summary>Loads value captions.</summary>
        /// <param name="reader">The reader.</param>
        /// <param name="recordData">Information describing the record.</param>
        /// <param name="table">The table.</param>
        private void LoadValueCaptions(IDataReader reader, object[] recordData, TableInfo table)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                FieldInfo field;
                if (table.Fields.TryGetSchemaObject(reader.GetName(i), out field) && field.HasValueCaptions && !Convert.IsDBNull(recordData[i]))
                {
                    // Assumes coded values convert to Int32; a non-numeric value
                    // throws here and empties the whole result.
                    int value = Convert.ToInt32(recordData[i]);
                    string caption = field.GetValueCaption(value);
                    // When a code has no caption the raw number is kept, so such a column can hold
                    // both numbers and text.
                    if (!string.IsNullOrEmpty(caption))
                    {
                        recordData[i] = caption;
                    }
                }
            }
        }
    }
}
