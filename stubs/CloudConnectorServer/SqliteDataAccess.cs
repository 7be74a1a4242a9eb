// Stand-in for the cloud connector's DataAccess server (outside service): the DataAccess calls
// answered from a SQLite database, with values converted by the reporting mapping profile.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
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
                    table.Rows.Add("Tables", 3, 3);
                    table.Rows.Add("Views", 3, 3);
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
                    var name = restrictions.Length > 2 ? restrictions[2] : null;
                    foreach (var row in Query(connection,
                        "SELECT name, type FROM sqlite_master WHERE type IN " + types + " AND name NOT LIKE 'sqlite\\_%' ESCAPE '\\' AND (@name IS NULL OR name = @name) ORDER BY name",
                        ("@name", name)))
                    {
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
                        table.Rows.Add(CATALOG, string.Empty, tableName, row[1], Convert.ToInt32(row[0]) + 1, Convert.ToInt64(row[3]) == 0 ? "YES" : "NO", ((string)row[2]).ToUpperInvariant());
                    }

                    return table;
                case "DATATYPES":
                    table.Columns.Add("TypeName", typeof(string));
                    table.Columns.Add("ProviderDbType", typeof(int));
                    table.Columns.Add("DataType", typeof(string));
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
            return connection;
        }

        private SqliteCommand CreateCommand(SqliteConnection connection, DatabaseCommand request)
        {
            var command = connection.CreateCommand();
            command.CommandText = request.CommandText;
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
