// Stand-in for the cloud connector's DataAccess server (outside service): the DataAccess calls
// answered from a SQLite database, with values converted by the reporting mapping profile. The
// statements come in SQL Server's dialect and are brought into SQLite's; every table is served
// with the row_id key column the connector's views have.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AutoMapper;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Microsoft.Data.Sqlite;
using SelviZa.Stelvio.Reporting.Abstractions;
using SelviZa.Stelvio.Reporting.Common.Ado;
using SelviZa.Stelvio.Reporting.Common.Grpc;
using SelviZa.Stelvio.Reporting.Grpc.Common;

namespace CloudConnectorServer
{
    internal sealed class SqliteDataAccess
    {
        private const string CATALOG = "main";
        private readonly string _connectionString;
        private readonly IMapper _mapper = new MapperConfiguration(cfg => cfg.AddMaps(typeof(ServiceNames).Assembly)).CreateMapper();
        private static readonly Regex Top = new Regex(@"\GTOP\s*\(?\s*(\d+)\s*\)?", RegexOptions.IgnoreCase);

        public SqliteDataAccess(string databasePath)
        {
            _connectionString = new SqliteConnectionStringBuilder { DataSource = databasePath }.ToString();
        }

        public Task ExecuteReader(QueryRequest request, IServerStreamWriter<QueryResult> stream, ServerCallContext context)
        {
            return Run(async () =>
            {
                using (var connection = Open())
                using (var command = CreateCommand(connection, request.Command))
                using (var reader = command.ExecuteReader())
                {
                    var columns = GetColumns(reader);
                    await stream.WriteAsync(new QueryResult { MetaData = new ResultMetaData { Columns = { columns }, HasRows = reader.HasRows } });
                    while (reader.Read())
                    {
                        await stream.WriteAsync(new QueryResult { DataRow = ToRow(reader, columns) });
                    }
                }
            });
        }

        public Task<NonQueryResult> ExecuteNonQuery(NonQueryRequest request, ServerCallContext context)
        {
            return Run(() =>
            {
                using (var connection = Open())
                using (var command = CreateCommand(connection, request.Command))
                {
                    return Task.FromResult(new NonQueryResult { RowsAffected = command.ExecuteNonQuery() });
                }
            });
        }

        public Task<ScalarValue> ExecuteScalar(QueryRequest request, ServerCallContext context)
        {
            return Run(() =>
            {
                using (var connection = Open())
                using (var command = CreateCommand(connection, request.Command))
                using (var reader = command.ExecuteReader())
                {
                    var columns = GetColumns(reader);
                    var result = new ScalarValue();
                    if (columns.Count > 0 && reader.Read())
                    {
                        result.ColumnDefinition = columns[0];
                        result.Value = ToRow(reader, columns).Values[0].Value;
                    }

                    return Task.FromResult(result);
                }
            });
        }

        public Task<DatabaseMetadata> GetDatabaseMetadata(Empty request, ServerCallContext context)
        {
            using (var connection = Open())
            {
                return Task.FromResult(new DatabaseMetadata
                {
                    Database = connection.Database,
                    DataSource = connection.DataSource,
                    ServerVersion = connection.ServerVersion,
                    EnforcesTypeRestrictions = false
                });
            }
        }

        /// <summary>
        /// Collections in the shape of SQL Server's: MetaDataCollections, Tables, Views (tables
        /// and views, as the connector offers every table as a view), Columns (the first
        /// restriction names the table) and DataTypes.
        /// </summary>
        public Task GetSchema(GetSchemaRequest request, IServerStreamWriter<QueryResult> stream, ServerCallContext context)
        {
            return Run(async () =>
            {
                var restrictions = request.Restrictions.Select(r => r.Value).ToArray();
                DataTable table;
                using (var connection = Open())
                {
                    table = GetSchemaTable(connection, string.IsNullOrEmpty(request.CollectionName) ? "MetaDataCollections" : request.CollectionName, restrictions);
                }

                var columns = table.Columns.Cast<DataColumn>().Select(c => _mapper.Map<DataColumn, ColumnDefinition>(c)).ToList();
                await stream.WriteAsync(new QueryResult { MetaData = new ResultMetaData { Columns = { columns }, HasRows = table.Rows.Count > 0 } });
                foreach (DataRow row in table.Rows)
                {
                    var values = new ResultRow();
                    for (var i = 0; i < columns.Count; i++)
                    {
                        values.Values.Add(new RowValue { Value = ToText(columns[i], row[i]) });
                    }

                    await stream.WriteAsync(new QueryResult { DataRow = values });
                }
            });
        }

        private static DataTable GetSchemaTable(SqliteConnection connection, string collectionName, string[] restrictions)
        {
            var table = new DataTable(collectionName);
            switch (collectionName.ToUpperInvariant())
            {
                case "METADATACOLLECTIONS":
                    table.Columns.Add(SchemaCollectionColumnNames.COLLECTION_NAME, typeof(string));
                    table.Columns.Add(SchemaCollectionColumnNames.NUMBER_OF_RESTRICTIONS, typeof(int));
                    table.Columns.Add(SchemaCollectionColumnNames.NUMBER_OF_IDENTIFIER_PARTS, typeof(int));
                    table.Rows.Add("MetaDataCollections", 0, 0);
                    // Tables and Views report three restrictions, and only the third, the name,
                    // filters. SqlClient's Tables collection takes a fourth restriction, the table
                    // type.
                    table.Rows.Add("Tables", 3, 3);
                    table.Rows.Add("Views", 3, 3);
                    // Columns takes one restriction, the table name, read from the first slot.
                    // SqlClient's Columns collection takes four restrictions (catalog, schema,
                    // table and column), with the table third.
                    table.Rows.Add("Columns", 1, 4);
                    table.Rows.Add("DataTypes", 0, 0);
                    return table;
                case "TABLES":
                case "VIEWS":
                    table.Columns.Add("TABLE_CATALOG", typeof(string));
                    table.Columns.Add("TABLE_SCHEMA", typeof(string));
                    table.Columns.Add("TABLE_NAME", typeof(string));
                    table.Columns.Add("TABLE_TYPE", typeof(string));
                    var types = collectionName.Equals("Tables", StringComparison.OrdinalIgnoreCase) ? "('table')" : "('table', 'view')";
                    // The catalog and schema restrictions are ignored, and a null or missing name
                    // lists every table. For example, restrictions {null, null, "Orders"} give
                    // only the Orders row.
                    var name = restrictions.Length > 2 ? restrictions[2] : null;
                    foreach (var row in Query(connection,
                        "SELECT name, type FROM sqlite_master WHERE type IN " + types + " AND name NOT LIKE 'sqlite\\_%' ESCAPE '\\' AND (@name IS NULL OR name = @name) ORDER BY name",
                        ("@name", name)))
                    {
                        // The catalog is always main and the schema is an empty string, where SQL
                        // Server reports each table's own schema, such as dbo.
                        table.Rows.Add(CATALOG, string.Empty, row[0], (string)row[1] == "view" ? "VIEW" : "BASE TABLE");
                    }

                    return table;
                case "COLUMNS":
                    table.Columns.Add("TABLE_CATALOG", typeof(string));
                    table.Columns.Add("TABLE_SCHEMA", typeof(string));
                    table.Columns.Add("TABLE_NAME", typeof(string));
                    table.Columns.Add("COLUMN_NAME", typeof(string));
                    table.Columns.Add("ORDINAL_POSITION", typeof(int));
                    table.Columns.Add("IS_NULLABLE", typeof(string));
                    table.Columns.Add("DATA_TYPE", typeof(string));
                    var tableName = restrictions.Length > 0 ? restrictions[0] : null;
                    foreach (var row in Query(connection, "SELECT cid, name, type, \"notnull\" FROM pragma_table_info(@table) ORDER BY cid", ("@table", tableName)))
                    {
                        // ORDINAL_POSITION counts from 1 as in SQL Server, so SQLite's cid 0 gives
                        // 1. DATA_TYPE is SQLite's declared type in upper case (for example
                        // "integer" gives "INTEGER"), not one of SQL Server's type names.
                        table.Rows.Add(CATALOG, string.Empty, tableName, row[1], Convert.ToInt32(row[0]) + 1, Convert.ToInt64(row[3]) == 0 ? "YES" : "NO", ((string)row[2]).ToUpperInvariant());
                    }

                    return table;
                case "DATATYPES":
                    table.Columns.Add("TypeName", typeof(string));
                    table.Columns.Add("ProviderDbType", typeof(int));
                    table.Columns.Add("DataType", typeof(string));
                    // There are only three columns and five rows, one per SQLite storage class
                    // mapped to a SqlDbType. SqlClient's DataTypes collection has many more
                    // columns, such as ColumnSize and CreateFormat.
                    table.Rows.Add("INTEGER", (int)SqlDbType.BigInt, typeof(long).FullName);
                    table.Rows.Add("REAL", (int)SqlDbType.Float, typeof(double).FullName);
                    table.Rows.Add("NUMERIC", (int)SqlDbType.Decimal, typeof(decimal).FullName);
                    table.Rows.Add("TEXT", (int)SqlDbType.NVarChar, typeof(string).FullName);
                    table.Rows.Add("BLOB", (int)SqlDbType.VarBinary, typeof(byte[]).FullName);
                    return table;
                default:
                    throw new RpcException(new Status(StatusCode.InvalidArgument, $"The schema collection '{collectionName}' is not supported."));
            }
        }

        private static IEnumerable<object[]> Query(SqliteConnection connection, string sql, params (string Name, string Value)[] parameters)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                foreach (var (parameterName, value) in parameters)
                {
                    command.Parameters.AddWithValue(parameterName, (object)value ?? DBNull.Value);
                }

                using (var reader = command.ExecuteReader())
                {
                    var rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        rows.Add(values);
                    }

                    return rows;
                }
            }
        }

        private SqliteConnection Open()
        {
            var connection = new SqliteConnection(_connectionString);
            connection.Open();
            AddRowIds(connection);
            return connection;
        }

        /// <summary>
        /// The client reads row_id as the record key of every view. A table without that column
        /// is served, on this connection, through a temporary view of the same name that adds
        /// SQLite's rowid as row_id; the data file stays as it is.
        /// </summary>
        private static void AddRowIds(SqliteConnection connection)
        {
            foreach (var row in Query(connection,
                "SELECT t.name FROM pragma_table_list t WHERE t.schema = 'main' AND t.type = 'table' AND NOT t.wr AND t.name NOT LIKE 'sqlite\\_%' ESCAPE '\\' " +
                "AND NOT EXISTS (SELECT 1 FROM pragma_table_info(t.name) c WHERE c.name = 'row_id' COLLATE NOCASE)"))
            {
                using (var command = connection.CreateCommand())
                {
                    var name = "\"" + ((string)row[0]).Replace("\"", "\"\"") + "\"";
                    command.CommandText = $"CREATE TEMP VIEW IF NOT EXISTS {name} AS SELECT rowid AS row_id, * FROM main.{name}";
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Brings a statement of SQL Server's dialect into SQLite's: an N'…' literal becomes '…',
        /// and TOP n leaves its SELECT for a LIMIT n at the SELECT's end (the end of the statement,
        /// or the bracket that closes a subquery). Literals and quoted names are kept as they are.
        /// </summary>
        internal static string ToSqlite(string statement)
        {
            var result = new StringBuilder(statement.Length + 16);
            var limits = new Stack<(int Depth, string Count)>();
            var depth = 0;
            for (var i = 0; i < statement.Length; i++)
            {
                var c = statement[i];
                var wordStart = i == 0 || !(char.IsLetterOrDigit(statement[i - 1]) || statement[i - 1] == '_');
                if (c == '\'' || c == '"' || c == '[')
                {
                    var close = c == '[' ? ']' : c;
                    var end = i + 1;
                    while (end < statement.Length && !(statement[end] == close && (end + 1 == statement.Length || statement[end + 1] != close)))
                    {
                        // A doubled quote stands for the quote itself.
                        end += statement[end] == close ? 2 : 1;
                    }

                    result.Append(statement, i, Math.Min(end + 1, statement.Length) - i);
                    i = end;
                    continue;
                }

                Match top;
                if ((c == 'N' || c == 'n') && wordStart && i + 1 < statement.Length && statement[i + 1] == '\'')
                {
                    continue;
                }
                else if (wordStart && (top = Top.Match(statement, i)).Success)
                {
                    limits.Push((depth, top.Groups[1].Value));
                    i += top.Length - 1;
                    continue;
                }
                else if (c == '(')
                {
                    depth++;
                }
                else if (c == ')')
                {
                    while (limits.Count > 0 && limits.Peek().Depth == depth)
                    {
                        result.Append(" LIMIT ").Append(limits.Pop().Count);
                    }

                    depth--;
                }

                result.Append(c);
            }

            result.Length = result.ToString().TrimEnd().TrimEnd(';').Length;
            while (limits.Count > 0)
            {
                result.Append(" LIMIT ").Append(limits.Pop().Count);
            }

            return result.ToString();
        }

        private SqliteCommand CreateCommand(SqliteConnection connection, DatabaseCommand request)
        {
            var command = connection.CreateCommand();
            command.CommandText = ToSqlite(request.CommandText);
            if (request.CommandTimeout.HasValue)
            {
                command.CommandTimeout = request.CommandTimeout.Value;
            }

            foreach (var parameterMessage in request.Parameters)
            {
                var parameter = command.CreateParameter();
                _mapper.Map<DbParameterMessage, DbParameter>(parameterMessage, parameter);
                command.Parameters.Add(parameter);
            }

            return command;
        }

        private List<ColumnDefinition> GetColumns(DbDataReader reader)
        {
            var columns = new List<ColumnDefinition>();
            for (var i = 0; i < reader.FieldCount; i++)
            {
                var column = _mapper.Map<DataColumn, ColumnDefinition>(new DataColumn(reader.GetName(i), reader.GetFieldType(i)));
                column.Ordinal = i;
                columns.Add(column);
            }

            return columns;
        }

        private ResultRow ToRow(DbDataReader reader, IList<ColumnDefinition> columns)
        {
            var row = new ResultRow();
            for (var i = 0; i < columns.Count; i++)
            {
                // SQLite types values per row, so a value is brought to its column's type first.
                var value = reader.IsDBNull(i) ? DBNull.Value : Convert.ChangeType(reader.GetValue(i), reader.GetFieldType(i), CultureInfo.InvariantCulture);
                row.Values.Add(new RowValue { Value = ToText(columns[i], value) });
            }

            return row;
        }

        private string ToText(ColumnDefinition column, object value)
        {
            return _mapper.Map<ValueDescriptor<object>, string>(new ValueDescriptor<object>(column.DataType, column.Format, value));
        }

        /// <summary>
        /// SQLite errors reach the client as InvalidArgument with SQLite's message.
        /// </summary>
        private static async Task<T> Run<T>(Func<Task<T>> action)
        {
            try
            {
                return await action();
            }
            catch (SqliteException ex)
            {
                throw new RpcException(new Status(StatusCode.InvalidArgument, ex.Message));
            }
        }

        private static Task Run(Func<Task> action)
        {
            return Run(async () =>
            {
                await action();
                return true;
            });
        }
    }
}
