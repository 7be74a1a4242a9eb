/*
 * Runs ADO.NET commands remotely. Each Execute method builds a DatabaseCommand from CommandText,
 * CommandTimeout and the mapped parameters, gets a client from the delegate and sends the request
 * with a deadline derived from the timeout. Non-query calls return the affected row count. Scalar
 * calls map the returned string value back to a typed object. Reader calls wrap the result stream
 * in a CloudConnectorDataReader. The same mapper converts parameters on the way out and values on
 * the way back.
 */
using AutoMapper;
using SelviZa.Stelvio.Reporting.Abstractions;
using SelviZa.Stelvio.Reporting.Common.Ado;
using SelviZa.Stelvio.Reporting.Common.Grpc;
using System;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace SelviZa.Stelvio.Reporting.GrpcClient
{
    /// <summary>
    /// ADO.NET command that runs its text on the connector through the DataAccess service. Only
    /// text commands are supported; parameters travel as typed strings.
    /// </summary>
    public sealed class CloudConnectorDbCommand : DbCommand
    {
        /// <summary>
        /// Invoked on every execution, so each call asks the delegate for the client rather than
        /// holding one.
        /// </summary>
        private readonly Func<IDataAccessClient> _getDataAccessClient;
        private readonly IMapper _mapper;
        private readonly CloudConnectorDbParameterCollection _parameters = new CloudConnectorDbParameterCollection();
        private CommandType _commandType = CommandType.Text;

        public CloudConnectorDbCommand(Func<IDataAccessClient> getDataAccessClient, IMapper mapper)
        {
            _getDataAccessClient = getDataAccessClient ?? throw new ArgumentNullException(nameof(getDataAccessClient));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public override string CommandText { get; set; }

        /// <summary>
        /// Seconds the server may take; 0 means no limit.
        /// </summary>
        public override int CommandTimeout { get; set; } = 30;

        public override CommandType CommandType
        {
            get => _commandType;
            // Any value other than Text throws, so CommandType never leaves Text.
            set => _commandType = value == CommandType.Text ? value : throw new NotSupportedException($"Command type {value} is not supported in CloudConnectorDbCommand.");
        }

        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbParameterCollection DbParameterCollection => _parameters;

        protected override DbTransaction DbTransaction
        {
            get => null;
            set
            {
                // Assigning null is accepted and ignored; only a real transaction is refused, and
                // the getter always returns null.
                if (value != null)
                {
                    throw new NotSupportedException("Transactions are not supported in CloudConnectorConnection.");
                }
            }
        }

        public override void Cancel()
        {
        }

        public override int ExecuteNonQuery()
        {
            var result = _getDataAccessClient().ExecuteNonQuery(new NonQueryRequest { Command = CreateDatabaseCommand() }, deadline: GetDeadline());
            return result.RowsAffected;
        }

        public override object ExecuteScalar()
        {
            var request = new QueryRequest { Command = CreateDatabaseCommand(), CommandBehavior = QueryRequest.Types.CommandBehaviorEnum.SingleResult };
            var scalar = _getDataAccessClient().ExecuteScalar(request, deadline: GetDeadline());
            var column = scalar.ColumnDefinition;
            // Without a column definition or data type the raw string is returned, and a null
            // value becomes DBNull.Value.
            if (column == null || string.IsNullOrEmpty(column.DataType))
            {
                return (object)scalar.Value ?? DBNull.Value;
            }

            // Otherwise the type name, format and string value go to the mapper, which produces
            // the typed object.
            return _mapper.Map<ValueDescriptor<string>, object>(new ValueDescriptor<string>(column.DataType, column.Format, scalar.Value));
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return new CloudConnectorDbParameter();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            // The ADO.NET behavior flags are cast by their numeric value to the request enum.
            var request = new QueryRequest { Command = CreateDatabaseCommand(), CommandBehavior = (QueryRequest.Types.CommandBehaviorEnum)behavior };
            var stream = _getDataAccessClient().ExecuteReader(request, deadline: GetDeadline());
            // The connection goes to the reader only when CloseConnection was requested; otherwise
            // the reader gets null.
            return new CloudConnectorDataReader(stream, _mapper, behavior.HasFlag(CommandBehavior.CloseConnection) ? Connection : null);
        }

        private DatabaseCommand CreateDatabaseCommand()
        {
            // Checked before any request is built, so a missing or blank text fails locally
            // without a remote call.
            if (string.IsNullOrWhiteSpace(CommandText))
            {
                throw new InvalidOperationException("CommandText is missing.");
            }

            var command = new DatabaseCommand { CommandText = CommandText, CommandTimeout = CommandTimeout };
            // Parameters are mapped in collection order; the cast cannot fail since the collection
            // only stores CloudConnectorDbParameter items.
            command.Parameters.AddRange(_parameters.Cast<CloudConnectorDbParameter>().Select(p => _mapper.Map<CloudConnectorDbParameter, DbParameterMessage>(p)));
            return command;
        }

        private DateTime? GetDeadline()
        {
            // With the default of 30 the deadline is 30 seconds after the current UTC time; a
            // timeout of 0 or below gives no deadline.
            return CommandTimeout > 0 ? DateTime.UtcNow.AddSeconds(CommandTimeout) : (DateTime?)null;
        }
    }
}
