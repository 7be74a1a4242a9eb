/*
 * Adapts a remote data-access service reached over gRPC to ADO.NET's DbConnection. Open runs a
 * gRPC health check against the connection's host and maps the reply to the connection state;
 * Close reports release through the pool's DecrementChannelUsageAsync. Commands, schema queries
 * and the Database, DataSource and ServerVersion properties each ask the IChannelPool for the
 * channel of the current connection string. The health client, the database metadata and the
 * AutoMapper mapper are each built lazily and then reused for the life of the connection.
 * Transactions and database changes are rejected with NotSupportedException.
 */
using AutoMapper;
using Grpc.Core;
using Grpc.Core.Interceptors;
using Grpc.Health.V1;
using SelviZa.Stelvio.Common.Grpc;
using SelviZa.Stelvio.Common.Grpc.Interceptors.Exceptions;
using SelviZa.Stelvio.Core.Utils;
using SelviZa.Stelvio.Reporting.Abstractions;
using SelviZa.Stelvio.Reporting.Common.Exceptions;
using SelviZa.Stelvio.Reporting.Common.Grpc;
using SelviZa.Stelvio.Reporting.Grpc.Common;
using Nito.AsyncEx;
using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using static Grpc.Health.V1.Health;
using GrpcDataAccessClient = SelviZa.Stelvio.Reporting.Common.Grpc.DataAccess.DataAccessClient;

namespace SelviZa.Stelvio.Reporting.GrpcClient
{
    [ExcludeFromCodeCoverage]
    public sealed class CloudConnectorConnection : DbConnection
    {
        #region private variables
        /// <summary>
        /// Defaults to ChannelPool.Instance, so connections with the same connection string share
        /// one channel.
        /// </summary>
        private readonly IChannelPool _channelPool;
        private readonly CloudConnectorConnectionStringBuilder _connectionStringBuilder;
        private readonly Func<ChannelBase, IDataAccessClient> _dataAccessClientFactory;
        /// <summary>
        /// The metadata call runs at most once per connection; Database, DataSource and
        /// ServerVersion all read its result.
        /// </summary>
        private readonly AsyncLazy<DatabaseMetadata> _databaseMetadata;
        /// <summary>
        /// Created on the first Open; once built, it keeps the channel that was current at that
        /// time, even if ConnectionString changes later.
        /// </summary>
        private readonly Lazy<HealthClient> _healthCheckClient;
        private readonly Func<ChannelBase, HealthClient> _healthCheckClientFactory;
        /// <summary>
        /// Built on first use by CreateDbCommand or by schema conversion, and handed to each
        /// command.
        /// </summary>
        private readonly Lazy<IMapper> _mapper;
        /// <summary>
        /// Set only by Open and Close; starts as Closed.
        /// </summary>
        private ConnectionState _connectionState;
        private string _connectionString;
        private bool _disposed;
        /// <summary>
        /// Host taken from the connection string, used as the target of the health check.
        /// </summary>
        private string _host;
        #endregion
        #region public constructors
        /// <summary>
        /// Starts with a null connection string, so ConnectionString must be set before Open, or
        /// Open throws CloudConnectorException.
        /// </summary>
        public CloudConnectorConnection()
            : this(null)
        { }
        public CloudConnectorConnection(string connectionString)
            : this(connectionString, ChannelPool.Instance)
        { }
        #endregion
        #region internal constructor
        internal CloudConnectorConnection(string connectionString, IChannelPool channelPool)
            : this(connectionString, channelPool, channel => new HealthClient(channel))
        { }
        internal CloudConnectorConnection(string connectionString, IChannelPool channelPool, Func<ChannelBase, HealthClient> healthCheckClientFactory)
            : this(connectionString, channelPool, healthCheckClientFactory, DataAccessClientFactory, new CloudConnectorConnectionStringBuilder())
        { }
        /// <summary>
        /// The fullest constructor lets the pool, the client factories and the builder be injected;
        /// the other constructors chain to it with the production defaults.
        /// </summary>
        internal CloudConnectorConnection(string connectionString, IChannelPool channelPool, Func<ChannelBase, HealthClient> healthCheckClientFactory, Func<ChannelBase, IDataAccessClient> dataAccessClientFactory, CloudConnectorConnectionStringBuilder connectionStringBuilder)
        {
            _connectionState = ConnectionState.Closed;
            _connectionString = connectionString;
            _healthCheckClient = new Lazy<HealthClient>(CreateHealthCheckClient);
            _databaseMetadata = new AsyncLazy<DatabaseMetadata>(GetDatabaseMetadata);
            _mapper = new Lazy<IMapper>(CreateMapper);
            _channelPool = channelPool ?? throw new ArgumentNullException(nameof(channelPool));
            _healthCheckClientFactory =
                healthCheckClientFactory ?? throw new ArgumentNullException(nameof(healthCheckClientFactory));
            _dataAccessClientFactory =
                dataAccessClientFactory ?? throw new ArgumentNullException(nameof(dataAccessClientFactory));
            _connectionStringBuilder = connectionStringBuilder ?? throw new ArgumentNullException(nameof(connectionStringBuilder));
            // Parses the string into the injected builder so Host and the other keys can be read.
            connectionStringBuilder.ConnectionString = connectionString;
            // A missing Host becomes an empty string here.
            _host = _connectionStringBuilder.Host ?? "";
        }
        #endregion
        #region protected methods
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw new NotSupportedException("Transactions are not supported in CloudConnectorConnection.");
        }
        protected override DbCommand CreateDbCommand()
        {
            // GetDataAccessClient is passed as a method, so each command gets its channel and
            // client when it runs rather than when it is created.
            return new CloudConnectorDbCommand(GetDataAccessClient, _mapper.Value) { Connection = this };
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                // A second Dispose is ignored.
                Close();
                // Marked only after Close, since Close itself does not look at the disposed flag.
                _disposed = true;
            }
            base.Dispose(disposing);
        }
        #endregion
        #region public properties
        public override string ConnectionString
        {
            get
            {
                CheckDisposed();
                return _connectionString;
            }
            set
            {
                CheckDisposed();
                _connectionString = value ?? throw new ArgumentNullException(nameof(value));
                _connectionStringBuilder.ConnectionString = value;
                // Host is re-read so the next health check targets the new string's host.
                _host = _connectionStringBuilder.Host;
                if (State != ConnectionState.Closed)
                {
                    throw new InvalidOperationException();
                }
            }
        }
        public override string Database
        {
            get
            {
                CheckDisposed();
                VerifyChannel("get Database");
                // Blocks on the lazy metadata task: the first read makes the gRPC call and later
                // reads reuse its result. A failed call surfaces as an AggregateException from
                // Task.Result.
                return _databaseMetadata.Task.Result.Database;
            }
        }
        public override string DataSource
        {
            get
            {
                CheckDisposed();
                VerifyChannel("get Data Source");
                return _databaseMetadata.Task.Result.DataSource;
            }
        }
        public override string ServerVersion
        {
            get
            {
                CheckDisposed();
                VerifyChannel("get Server Version");
                return _databaseMetadata.Task.Result.ServerVersion;
            }
        }
        public override ConnectionState State => _connectionState;
        #endregion
        #region public methods
        /// <summary>
        /// Advances a query result stream from synchronous code by running MoveNext inside
        /// AsyncContext.Run. Cancellation is rethrown; any other exception is reported as false, so
        /// callers see it as the end of the stream.
        /// </summary>
        public static bool TryReadStream(IAsyncStreamReader<QueryResult> asyncStreamReader)
        {
            return AsyncContext.Run(async () =>
            {
                try
                {
                    return await asyncStreamReader.MoveNext().ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception)
                {
                    return false;
                }
            });
        }
        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException("Change database is not supported in CloudConnectorConnection.");
        }
        public override void Close()
        {
            if (_connectionState != ConnectionState.Closed)
            {
                // Runs for both Open and Broken, so a connection whose Open failed the health
                // check still reports release. The pool call is awaited synchronously.
                _channelPool.DecrementChannelUsageAsync(_connectionString).ConfigureAwait(false).GetAwaiter().GetResult();
                _connectionState = ConnectionState.Closed;
            }
        }
        /// <summary>
        /// Builds a new client on every call over the pooled channel; throws
        /// CloudConnectorException if the connection string is blank.
        /// </summary>
        public IDataAccessClient GetDataAccessClient()
        {
            return _dataAccessClientFactory(GetChannel());
        }
        public override DataTable GetSchema()
        {
            return GetSchemaInternal();
        }
        public override DataTable GetSchema(string collectionName)
        {
            return GetSchemaInternal(collectionName);
        }
        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            return GetSchemaInternal(collectionName, restrictionValues);
        }
        public override void Open()
        {
            if (string.IsNullOrWhiteSpace(ConnectionString))
            {
                throw new CloudConnectorException("ConnectionString missing.");
            }

            // The state is stored before the check, so a failed Open leaves State as Broken (or
            // Closed for an unmapped status), and Broken still makes Close call the pool.
            _connectionState = GetConnectionState();

            if (State != ConnectionState.Open)
            {
                throw new CloudConnectorException("Failed to connect to the Cloud Connector Service.");
            }
        }
        #endregion
        #region internal interface for testing
        /// <summary>
        /// Wraps the channel in RpcExceptionInterceptor so gRPC errors from data-access calls pass
        /// through RpcExceptionWrapper before reaching the caller.
        /// </summary>
        internal static IDataAccessClient DataAccessClientFactory(ChannelBase channel)
        {
            var errorsWrapper = new RpcExceptionWrapper(() => false, null);
            var rpcExceptionHandler = new RpcExceptionInterceptor(errorsWrapper);
            var dataAccessClient = new GrpcDataAccessClient(channel.Intercept(rpcExceptionHandler));
            return new DataAccessClient(dataAccessClient);
        }
        #endregion
        #region private methods
        private static IMapper CreateMapper()
        {
            // Loads every AutoMapper profile in the assembly that defines ServiceNames.
            return new MapperConfiguration(cfg => cfg.AddMaps(typeof(ServiceNames).Assembly)).CreateMapper();
        }
        private void CheckDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(typeof(CloudConnectorConnection).Name);
            }
        }
        private HealthClient CreateHealthCheckClient()
        {
            VerifyChannel("create Health Check client");
            // The client is bound to whatever channel the pool returns on first use.
            return _healthCheckClientFactory(GetChannel());
        }
        private ChannelBase GetChannel()
        {
            ValidateConnectionString();
            return _channelPool.GetChannel(_connectionString);
        }
        private ConnectionState GetConnectionState()
        {
            return MapConnectionState(GetServiceState());
        }
        private async Task<DatabaseMetadata> GetDatabaseMetadata()
        {
            VerifyChannel("get database metadata");
            // Uses the generated client directly on the channel, without the exception interceptor
            // that DataAccessClientFactory adds.
            var client = new GrpcDataAccessClient(GetChannel());
            return await client.GetDatabaseMetadataAsync(new Google.Protobuf.WellKnownTypes.Empty());
        }
        private void GetSchemaBuildMetaDataTable(ResultMetaData metaData, DataTable dataTable)
        {
            foreach (var columnDefinition in metaData.Columns)
            {
                // Columns are added in the order the metadata lists them, which is the order in
                // which GetSchemaPopulateSchemaTable reads row values.
                var dataColumn = _mapper.Value.Map<ColumnDefinition, DataColumn>(columnDefinition);
                dataTable.Columns.Add(dataColumn);
            }
        }
        private DataTable GetSchemaInternal(string collectionName = null, string[] restrictionValues = null)
        {
            CheckDisposed();
            VerifyChannel(nameof(GetSchema));
            var dataAccess = _dataAccessClientFactory(GetChannel());
            var dataTable = new DataTable();
            var request = new GetSchemaRequest { CollectionName = collectionName };
            // A null restriction array and an empty one both send no restrictions.
            if (restrictionValues?.Length > 0)
            {
                request.Restrictions.Add(restrictionValues.Select(x => new GetSchemaRestriction { Value = x }));
            }
            var response = dataAccess.GetSchema(request);
            ResultMetaData resultMetaData = null;
            // The stream starts with column metadata; data rows that arrive before it are skipped
            // by GetSchemaPopulateSchemaTable. The reads are not guarded by TryReadStream, so a
            // stream error reaches the caller instead of giving a short or empty table.
            while (AsyncContext.Run(() => response.MoveNext()))
            {
                var currentResult = response.Current;
                if (currentResult.ActionCase == QueryResult.ActionOneofCase.MetaData)
                {
                    resultMetaData = currentResult.MetaData;
                    GetSchemaBuildMetaDataTable(resultMetaData, dataTable); // Only happen on first pass.
                }
                else
                {
                    var resultRow = currentResult.DataRow;
                    GetSchemaPopulateSchemaTable(dataTable, resultMetaData, resultRow);
                }
            }
            return dataTable;
        }
        private void GetSchemaPopulateSchemaTable(DataTable dataTable, ResultMetaData metaData, ResultRow row)
        {
            if (metaData != null)
            {
                // Each row value arrives as a string and is turned into a typed object by the
                // mapper, using the data type and format of the column at the same index.
                // row.Values must therefore hold at least as many entries as the metadata has
                // columns.
                var values = new object[metaData.Columns.Count];
                for (var i = 0; i < metaData.Columns.Count; i++)
                {
                    var columnDefinition = metaData.Columns[i];
                    var valueDescriptor = new ValueDescriptor<string>(columnDefinition.DataType, columnDefinition.Format, row.Values[i].Value);
                    values[i] = _mapper.Value.Map<ValueDescriptor<string>, object>(valueDescriptor);
                }
                dataTable.Rows.Add(values);
            }
        }
        private HealthCheckResponse.Types.ServingStatus GetServiceState()
        {
            // Asks the standard gRPC health service about this named service rather than about the
            // server as a whole.
            var request = new HealthCheckRequest { Service = "selviZa.stelvio.reporting.DataAccess" };
            var host = HostNameUtils.ExpandHostName(_host,
                HostServiceType.DataAccess);
            // WithHost sets the call's host to the same expanded name that ChannelPool uses when
            // it builds the channel.
            var response = _healthCheckClient.Value.WithHost(host).Check(request);
            return response.Status;
        }
        private ConnectionState MapConnectionState(HealthCheckResponse.Types.ServingStatus responseStatus)
        {
            var connectionState = ConnectionState.Closed;
            // Serving gives Open; Unknown, NotServing and ServiceUnknown give Broken; any other
            // status value keeps the default Closed.
            switch (responseStatus)
            {
                case HealthCheckResponse.Types.ServingStatus.Serving:
                    connectionState = ConnectionState.Open;
                    break;
                case HealthCheckResponse.Types.ServingStatus.Unknown:
                case HealthCheckResponse.Types.ServingStatus.NotServing:
                case HealthCheckResponse.Types.ServingStatus.ServiceUnknown:
                    connectionState = ConnectionState.Broken;
                    break;
            }
            return connectionState;
        }
        private void ValidateConnectionString()
        {
            if (string.IsNullOrWhiteSpace(_connectionString))
            {
                throw new CloudConnectorException("Connection string is invalid");
            }
        }
        private void VerifyChannel(string functionDescription)
        {
            // The check asks the pool for the channel, which ChannelPool creates if it is absent;
            // it throws only when the pool returns null.
            if (GetChannel() == null)
            {
                throw new InvalidOperationException($"Cannot {functionDescription} before gRPC channel is created (via Open method.");
            }
        }
        #endregion
    }
}
