/*
 * Exposes the generated gRPC DataAccess stub through IDataAccessClient by forwarding each call to
 * it unchanged. Every operation has two overloads: one takes headers, deadline and cancellation
 * token separately, the other takes them bundled in CallOptions. Streaming calls (ExecuteReader,
 * GetSchema) return only the response stream. Unary calls return the reply message, either
 * directly or from an awaited task. The stub is set once in the constructor and shared by every
 * call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using SelviZa.Stelvio.Reporting.Common.Grpc;

namespace SelviZa.Stelvio.Reporting.GrpcClient
{
	/// <summary>
	///     The data access client that is used by code interacting with stelvio over grpc.
	/// </summary>
	public class DataAccessClient : IDataAccessClient
	{
		/// <summary>
		/// Generated stub that performs each RPC; readonly and non-null once construction succeeds.
		/// </summary>
		private readonly DataAccess.DataAccessClient _grpcClient;

		/// <summary>
		///     Creates a new instance of the <see cref="DataAccessClient" /> class.
		/// </summary>
		/// <param name="grpcClient">The generated <see cref="DataAccess.DataAccessClient" />.</param>
		/// <exception cref="ArgumentNullException">Thrown when grpcClient is null.</exception>
		public DataAccessClient(DataAccess.DataAccessClient grpcClient)
		{
			// Rejecting null here means no forwarding method needs its own check on the stub.
			_grpcClient = grpcClient ?? throw new ArgumentNullException(nameof(grpcClient));
		}

		/// <inheritdoc />
		public IAsyncStreamReader<QueryResult> ExecuteReader(QueryRequest request, Metadata headers = null,
			DateTime? deadline = null, CancellationToken cancellationToken = default)
		{
			// Only the response stream of the server-streaming call is returned, so the caller
			// reads results solely by iterating this reader until it reports no more messages.
			return _grpcClient.ExecuteReader(request, headers, deadline, cancellationToken).ResponseStream;
		}

		/// <inheritdoc />
		public IAsyncStreamReader<QueryResult> ExecuteReader(QueryRequest request, CallOptions options)
		{
			// Same as the overload above, with headers, deadline and token read from options.
			return _grpcClient.ExecuteReader(request, options).ResponseStream;
		}

		/// <inheritdoc />
		public ScalarValue ExecuteScalar(QueryRequest request, Metadata headers = null, DateTime? deadline = null,
			CancellationToken cancellationToken = default)
		{
			// Blocking unary call: the thread waits until the server replies, the deadline passes
			// or the token is cancelled, and gRPC raises an RpcException on failure.
			return _grpcClient.ExecuteScalar(request, headers, deadline, cancellationToken);
		}

		/// <inheritdoc />
		public ScalarValue ExecuteScalar(QueryRequest request, CallOptions options)
		{
			return _grpcClient.ExecuteScalar(request, options);
		}

		/// <inheritdoc />
		public async Task<ScalarValue> ExecuteScalarAsync(QueryRequest request, Metadata headers = null,
			DateTime? deadline = null, CancellationToken cancellationToken = default)
		{
			// Awaiting the AsyncUnaryCall yields the reply message, and a failed call surfaces as
			// an exception from this await.
			return await _grpcClient.ExecuteScalarAsync(request, headers, deadline, cancellationToken);
		}

		/// <inheritdoc />
		public async Task<ScalarValue> ExecuteScalarAsync(QueryRequest request, CallOptions options)
		{
			return await _grpcClient.ExecuteScalarAsync(request, options);
		}

		/// <inheritdoc />
		public NonQueryResult ExecuteNonQuery(NonQueryRequest request, CallOptions options)
		{
			return _grpcClient.ExecuteNonQuery(request, options);
		}

		/// <inheritdoc />
		public NonQueryResult ExecuteNonQuery(NonQueryRequest request, Metadata headers = null, DateTime? deadline = null,
			CancellationToken cancellationToken = default)
		{
			// Blocking call that returns the server's NonQueryResult once the request completes.
			return _grpcClient.ExecuteNonQuery(request, headers, deadline, cancellationToken);
		}

		/// <inheritdoc />
		public async Task<NonQueryResult> ExecuteNonQueryAsync(NonQueryRequest request, CallOptions options)
		{
			return await _grpcClient.ExecuteNonQueryAsync(request, options);
		}

		/// <inheritdoc />
		public async Task<NonQueryResult> ExecuteNonQueryAsync(NonQueryRequest request, Metadata headers = null,
			DateTime? deadline = null, CancellationToken cancellationToken = default)
		{
			// Asynchronous counterpart; failures surface when the returned task is awaited.
			return await _grpcClient.ExecuteNonQueryAsync(request, headers, deadline, cancellationToken);
		}

		/// <inheritdoc />
		public DatabaseMetadata GetDatabaseMetadata(Metadata headers = null, DateTime? deadline = null,
			CancellationToken cancellationToken = default)
		{
			// The RPC takes no input, so an empty protobuf message is sent as the request.
			return _grpcClient.GetDatabaseMetadata(new Empty(), headers, deadline, cancellationToken);
		}

		/// <inheritdoc />
		public DatabaseMetadata GetDatabaseMetadata(CallOptions options)
		{
			return _grpcClient.GetDatabaseMetadata(new Empty(), options);
		}

		/// <inheritdoc />
		public async Task<DatabaseMetadata> GetDatabaseMetadataAsync(Metadata headers = null, DateTime? deadline = null,
			CancellationToken cancellationToken = default)
		{
			return await _grpcClient.GetDatabaseMetadataAsync(new Empty(), headers, deadline, cancellationToken);
		}

		/// <inheritdoc />
		public async Task<DatabaseMetadata> GetDatabaseMetadataAsync(CallOptions options)
		{
			// Same empty request, with all call settings taken from options.
			return await _grpcClient.GetDatabaseMetadataAsync(new Empty(), options);
		}

		/// <inheritdoc />
		public IAsyncStreamReader<QueryResult> GetSchema(GetSchemaRequest request, Metadata headers = null,
			DateTime? deadline = null, CancellationToken cancellationToken = default)
		{
			// As with ExecuteReader, schema data arrives as a stream of QueryResult messages read
			// through the returned reader.
			return _grpcClient.GetSchema(request, headers, deadline, cancellationToken).ResponseStream;
		}

		/// <inheritdoc />
		public IAsyncStreamReader<QueryResult> GetSchema(GetSchemaRequest request, CallOptions options)
		{
			// Options-based overload of the schema stream.
			return _grpcClient.GetSchema(request, options).ResponseStream;
		}
	}
}
