/*
 * Exposes a gRPC stream of QueryResult messages as a forward-only DbDataReader with a single
 * result set. The constructor blocks until the first message arrives and requires it to be column
 * metadata. From it the reader fixes the column order and resolves each column's CLR type through
 * the mapper. Read pulls later messages synchronously, skips any that are not rows, and maps each
 * row's strings into an object array. All value getters read from that array. Close, which Dispose
 * also calls, drains the stream and closes the optional connection.
 */
using AutoMapper;
using Grpc.Core;
using Nito.AsyncEx;
using SelviZa.Stelvio.Reporting.Abstractions;
using SelviZa.Stelvio.Reporting.Common.Ado;
using SelviZa.Stelvio.Reporting.Common.Grpc;
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace SelviZa.Stelvio.Reporting.GrpcClient
{
    /// <summary>
    /// Forward-only reader over a DataAccess result stream: the first message describes the
    /// columns, each later one is a row of typed strings that the mapper turns into values.
    /// </summary>
    public sealed class CloudConnectorDataReader : DbDataReader
    {
        /// <summary>
        /// When null, the caller keeps ownership of the connection and must close it.
        /// </summary>
        private readonly DbConnection _closeWithReader;
        /// <summary>
        /// Sorted by Ordinal, so an array index is the column's position and is also the index into
        /// each row's values.
        /// </summary>
        private readonly ColumnDefinition[] _columns;
        /// <summary>
        /// Parallel to _columns and filled once, so the schema getters never call the mapper again.
        /// </summary>
        private readonly Type[] _columnTypes;
        private readonly IMapper _mapper;
        private readonly ResultMetaData _metaData;
        private readonly IAsyncStreamReader<QueryResult> _stream;
        /// <summary>
        /// Null before the first Read and after Read returns false, which makes GetValue throw in
        /// both states.
        /// </summary>
        private object[] _current;
        private bool _isClosed;

        /// <param name="closeWithReader">Connection to close when the reader closes; may be null.</param>
        public CloudConnectorDataReader(IAsyncStreamReader<QueryResult> stream, IMapper mapper, DbConnection closeWithReader = null)
        {
            _stream = stream ?? throw new ArgumentNullException(nameof(stream));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _closeWithReader = closeWithReader;

            // The first read is not guarded like the later ones, so that an error of the command
            // (a bad query, say) reaches the caller instead of looking like an empty result.
            if (!AsyncContext.Run(() => _stream.MoveNext(CancellationToken.None)) || _stream.Current.ActionCase != QueryResult.ActionOneofCase.MetaData)
            {
                throw new InvalidOperationException("The result stream did not start with the column metadata.");
            }

            _metaData = _stream.Current.MetaData;
            // Positions come from the sort order, not from the Ordinal values themselves: columns
            // with ordinals 3 and 1 become positions 1 and 0, and gaps in the ordinals collapse.
            _columns = _metaData.Columns.OrderBy(c => c.Ordinal).ToArray();
            _columnTypes = _columns.Select(c => _mapper.Map<string, Type>(c.DataType)).ToArray();
        }

        public override int Depth => 0;
        public override int FieldCount => _columns.Length;
        /// <summary>
        /// Taken from the metadata, so it is known before any Read.
        /// </summary>
        public override bool HasRows => _metaData.HasRows;
        public override bool IsClosed => _isClosed;
        /// <summary>
        /// -1 is the DbDataReader value for a command that reports no affected rows.
        /// </summary>
        public override int RecordsAffected => -1;
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));

        public override void Close()
        {
            if (!_isClosed)
            {
                // Set before draining, so a second Close (for example from Dispose) returns at
                // once and any later Read throws.
                _isClosed = true;
                // The rest of the stream is drained so that the call ends on the server too.
                while (CloudConnectorConnection.TryReadStream(_stream))
                {
                }

                _closeWithReader?.Close();
            }
        }

        public override bool Read()
        {
            if (_isClosed)
            {
                throw new InvalidOperationException("The reader is closed.");
            }

            // Not read through TryReadStream, so an error in the middle of the stream reaches the
            // caller instead of cutting the rows short.
            while (AsyncContext.Run(() => _stream.MoveNext(CancellationToken.None)))
            {
                // Only DataRow messages become rows; a message of any other kind is passed over.
                if (_stream.Current.ActionCase != QueryResult.ActionOneofCase.DataRow)
                {
                    continue;
                }

                var values = _stream.Current.DataRow.Values;
                _current = new object[_columns.Length];
                for (var i = 0; i < _columns.Length; i++)
                {
                    // A row with fewer values than columns gets null for each missing one, and
                    // extra values are ignored. For example, 3 columns and 2 values give a null
                    // third descriptor.
                    var descriptor = new ValueDescriptor<string>(_columns[i].DataType, _columns[i].Format, i < values.Count ? values[i].Value : null);
                    // The mapper turns the string into a value using the column's DataType and
                    // Format.
                    _current[i] = _mapper.Map<ValueDescriptor<string>, object>(descriptor);
                }

                return true;
            }

            // Cleared so that GetValue after the end throws instead of returning the last row.
            _current = null;
            return false;
        }

        public override bool NextResult() => false;

        public override DataTable GetSchemaTable()
        {
            var table = SchemaTableUtils.CreateEmptySchemaTable();
            for (var i = 0; i < _columns.Length; i++)
            {
                var column = _columns[i];
                table.AddSchemaTableRow(column.Name, i, column.Size, _columnTypes[i], column.IsNullable, column.IsUnique, column.IsKey);
            }

            return table;
        }

        public override string GetDataTypeName(int ordinal) => _columnTypes[ordinal].Name;
        public override Type GetFieldType(int ordinal) => _columnTypes[ordinal];
        public override string GetName(int ordinal) => _columns[ordinal].Name;

        public override int GetOrdinal(string name)
        {
            // An exact match wins over a case-insensitive one. With columns "Id" and "ID", the
            // name "ID" finds the second column and "id" finds the first.
            var index = Array.FindIndex(_columns, c => string.Equals(c.Name, name, StringComparison.Ordinal));
            if (index < 0)
            {
                index = Array.FindIndex(_columns, c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
            }

            // IndexOutOfRangeException is what DbDataReader callers expect for an unknown column
            // name.
            return index >= 0 ? index : throw new IndexOutOfRangeException($"Column '{name}' not found.");
        }

        public override object GetValue(int ordinal)
        {
            if (_current == null)
            {
                throw new InvalidOperationException("No current row; call Read first.");
            }

            return _current[ordinal];
        }

        public override int GetValues(object[] values)
        {
            // Copies only as many values as both sides hold: 5 columns into a 3-slot array copies
            // 3 values and returns 3.
            var count = Math.Min(values.Length, FieldCount);
            for (var i = 0; i < count; i++)
            {
                values[i] = GetValue(i);
            }

            return count;
        }

        /// <summary>
        /// Only a DBNull value counts as null, so the result depends on what the mapper produced
        /// for the column.
        /// </summary>
        public override bool IsDBNull(int ordinal) => GetValue(ordinal) is DBNull;
        public override bool GetBoolean(int ordinal) => Get<bool>(ordinal);
        public override byte GetByte(int ordinal) => Get<byte>(ordinal);
        public override char GetChar(int ordinal) => Get<char>(ordinal);
        public override DateTime GetDateTime(int ordinal) => Get<DateTime>(ordinal);
        public override decimal GetDecimal(int ordinal) => Get<decimal>(ordinal);
        public override double GetDouble(int ordinal) => Get<double>(ordinal);
        public override float GetFloat(int ordinal) => Get<float>(ordinal);
        public override Guid GetGuid(int ordinal) => Get<Guid>(ordinal);
        public override short GetInt16(int ordinal) => Get<short>(ordinal);
        public override int GetInt32(int ordinal) => Get<int>(ordinal);
        public override long GetInt64(int ordinal) => Get<long>(ordinal);
        public override string GetString(int ordinal) => Get<string>(ordinal);

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            throw new NotSupportedException("Binary values are not supported in CloudConnectorDataReader.");
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            var text = GetString(ordinal);
            if (buffer == null)
            {
                // A null buffer asks for the total length, following the DbDataReader convention.
                return text.Length;
            }

            // With text "hello", offset 2 and length 10, this gives min(10, 3) = 3 and copies
            // "llo". An offset at or past the end gives 0.
            var count = Math.Max(0, Math.Min(length, text.Length - (int)dataOffset));
            text.CopyTo((int)dataOffset, buffer, bufferOffset, count);
            return count;
        }

        public override IEnumerator GetEnumerator() => new DbEnumerator(this, false);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Closing drains the stream, so disposing the reader also ends the call on the
                // server.
                Close();
            }

            base.Dispose(disposing);
        }

        private T Get<T>(int ordinal)
        {
            var value = GetValue(ordinal);
            // A value already of type T is returned as is. Otherwise it goes through
            // Convert.ChangeType with the invariant culture, so a long 5 read by GetInt32 becomes
            // the int 5.
            return value is T typed ? typed : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
