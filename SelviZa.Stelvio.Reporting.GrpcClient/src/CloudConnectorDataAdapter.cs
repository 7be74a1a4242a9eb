/*
 * Fills DataTables from a CloudConnector command by reading its data reader directly. Columns
 * missing from the target table are created from the reader's field names and types, uniqueness
 * and the primary key come from the reader's schema table, and rows can be skipped and capped.
 * Synchronous Fill calls run the same asynchronous path inside AsyncContext.Run. A connection the
 * adapter builds from a connection string is owned and disposed with the adapter; a connection or
 * command supplied by the caller is not.
 */
using SelviZa.Stelvio.Core.Extensions;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;

namespace SelviZa.Stelvio.Reporting.GrpcClient
{
    [ExcludeFromCodeCoverage]
    public sealed class CloudConnectorDataAdapter : DbDataAdapter
    {
        /// <summary>
        /// Holds only the connections this adapter created itself.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        public CloudConnectorDataAdapter()
        { }
        public CloudConnectorDataAdapter(DbCommand selectCommand)
        {
            selectCommand = selectCommand ?? throw new ArgumentNullException(nameof(selectCommand));
            SelectCommand = selectCommand;
        }
        public CloudConnectorDataAdapter(string commandText, CloudConnectorConnection connection)
        {
            commandText = commandText ?? throw new ArgumentNullException(nameof(commandText));
            connection = connection ?? throw new ArgumentNullException(nameof(connection));
            SelectCommand = connection.CreateCommand();
            SelectCommand.CommandText = commandText;
        }
        public CloudConnectorDataAdapter(string commandText, string connectionString)
        {
            commandText = commandText ?? throw new ArgumentNullException(nameof(commandText));
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(connectionString));
            }
            var connection = new CloudConnectorConnection(connectionString);
            _disposables.Add(connection);
            SelectCommand = connection.CreateCommand();
            SelectCommand.CommandText = commandText;
        }
        /// <summary>
        /// Each call adds a new table to the DataSet and fills it through the base Fill(DataTable),
        /// which reaches the override below; the return value counts that table's rows.
        /// </summary>
        public override int Fill(DataSet dataSet)
        {
            dataSet = dataSet ?? throw new ArgumentNullException(nameof(dataSet));
            var dataTable = new DataTable();
            dataSet.Tables.Add(dataTable);
            Fill(dataTable);
            return dataTable.Rows.Count;
        }

        public Task<int> FillAsync(DataTable dataTable)
        {
            // 0 and 0 mean that no rows are skipped and there is no limit.
            return FillAsync(dataTable, 0, 0);
        }

        private async Task<int> FillAsync(DataTable dataTable, int startRecord, int maxRecords)
        {
            // Rows come from SelectCommand; the reader is disposed when filling ends, including on
            // error.
            using (var dataReader = await SelectCommand.ExecuteReaderAsync())
            {
                var schemaTable = dataReader.GetSchemaTable().AsEnumerable();
                var primaryKeyColumns = new List<DataColumn>();
                if (dataReader.FieldCount > 0)
                {
                    for (var i = 0; i < dataReader.FieldCount; i++)
                    {
                        var columnName = dataReader.GetName(i);
                        var columnExists = dataTable.Columns.Contains(columnName);
                        // A column already in the table is reused with its existing type and is
                        // not added again.
                        var dataColumn = columnExists ? dataTable.Columns[columnName] : new DataColumn(columnName, dataReader.GetFieldType(i));
                        // Single matches the name exactly (ordinal, so case-sensitive) and throws
                        // if the schema table has no row, or several rows, with that name.
                        var schemaRow = schemaTable.Single(dataRow => dataRow.Field<string>("ColumnName").Equals(dataColumn.ColumnName, StringComparison.Ordinal));
                        // Key columns are constrained through the primary key rather than
                        // individually.
                        if (!columnExists)
                        {
                            // Unique is set before rows load, so duplicate values in that column
                            // throw during LoadDataRow.
                            dataColumn.Unique = schemaRow.Field<bool>("IsUnique");
                            dataTable.Columns.Add(dataColumn);
                        }
                        if (schemaRow.Field<bool>("IsKey"))
                        {
                            primaryKeyColumns.Add(dataColumn);
                        }
                    }
                    // One buffer is reused for every row.
                    var values = new object[dataReader.FieldCount];
                    var recordIndex = 0;
                    var loadedRecords = 0;
                    // maxRecords is checked before Read, so no row is read past the limit. For
                    // example, startRecord 2 and maxRecords 3 read rows 0 and 1 without loading
                    // them, load rows 2, 3 and 4, then stop.
                    while ((maxRecords == 0 || loadedRecords < maxRecords) && dataReader.Read())
                    {
                        if (recordIndex++ < startRecord)
                        {
                            continue;
                        }
                        loadedRecords++;
                        dataReader.GetValues(values);
                        // acceptChanges set to true leaves loaded rows Unchanged; if the table
                        // already has a primary key, a row with a matching key updates the
                        // existing row instead of adding a new one.
                        dataTable.LoadDataRow(values, true);
                    }
                }
                // Set after the rows load, and also when the reader has no fields; with no key
                // columns this clears any earlier primary key. Duplicate key values already in the
                // table make this assignment throw.
                dataTable.PrimaryKey = primaryKeyColumns.ToArray();
            }
            return dataTable.Rows.Count;
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes the connections created by the connection-string constructor.
                _disposables.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override int Fill(DataTable[] dataTables, int startRecord, int maxRecords, IDbCommand command, CommandBehavior behavior)
        {
            if (dataTables == null)
            {
                throw new ArgumentNullException(nameof(dataTables));
            }

            // Only the first table is filled; startRecord and maxRecords limit the rows loaded.
            var table = dataTables?.FirstOrDefault();
            if (table == null)
            {
                throw new ArgumentException("Data tables missing.", nameof(dataTables));
            }

            if (startRecord < 0)
            {
                throw new ArgumentException($"Invalid start record: '{startRecord}'.", nameof(startRecord));
            }

            if (maxRecords < 0)
            {
                throw new ArgumentException($"Invalid max records: '{maxRecords}'.", nameof(maxRecords));
            }

            // Several tables are accepted only when no paging is requested.
            if (1 < dataTables.Length)
            {
                if (startRecord != 0 || maxRecords != 0)
                {
                    throw new InvalidOperationException($"Only one table for start record {startRecord} and max records {maxRecords}");
                }
            }

            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            // Runs the asynchronous fill on a single-threaded context and blocks until it
            // finishes; FillAsync reads from SelectCommand, and command is only checked for null.
            return AsyncContext.Run(() =>
            {
                return FillAsync(table, startRecord, maxRecords);
            });
        }
    }
}
