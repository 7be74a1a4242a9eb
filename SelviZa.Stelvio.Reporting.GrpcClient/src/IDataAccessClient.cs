using System;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using SelviZa.Stelvio.Reporting.Common.Grpc;

namespace SelviZa.Stelvio.Reporting.GrpcClient
{
	/// <summary>
	///     Defines methods to interact with the Stelvio Server via grpc
	/// </summary>
	public interface IDataAccessClient
	{
		/// <summary>
		///     Sends a <see cref="QueryRequest" /> to the server.
		/// </summary>
		/// <param name="request">The <see cref="QueryRequest" /> to send.</param>
		/// <param name="headers">The headers to send with the request.</param>
		/// <param name="deadline">The <see cref="DateTime" /> to stop waiting for the call to finish.</param>
		/// <param name="cancellationToken">The token to cancel the call.</param>
		IAsyncStreamReader<QueryResult> ExecuteReader(QueryRequest request, Metadata headers = null,
			DateTime? deadline = null, CancellationToken cancellationToken = default);

		/// <summary>
		///     Sends a <see cref="QueryRequest" /> to the server using the <paramref name="options" />.
		/// </summary>
		/// <param name="request">The <see cref="QueryRequest" /> to send.</param>
		/// <param name="options">Optional call options.</param>
		IAsyncStreamReader<QueryResult> ExecuteReader(QueryRequest request, CallOptions options);

		/// <summary>
		///     Sends a <see cref="QueryRequest" /> to the server.
		/// </summary>
		/// <param name="request">The <see cref="QueryRequest" /> to send.</param>
		/// <param name="headers">The headers to send with the request.</param>
		/// <param name="deadline">The <see cref="DateTime" /> to stop waiting for the call to finish.</param>
		/// <param name="cancellationToken">The token to cancel the call.</param>
		ScalarValue ExecuteScalar(QueryRequest request, Metadata headers = null, DateTime? deadline = null,
			CancellationToken cancellationToken = default);

		/// <summary>
		///     Sends a <see cref="QueryRequest" /> to the server using the <paramref name="options" />.
		/// </summary>
		/// <param name="request">The <see cref="QueryRequest" /> to send.</param>
		/// <param name="options">Optional call options.</param>
		ScalarValue ExecuteScalar(QueryRequest request, CallOptions options);

		/// <summary>
		///     Sends a asynchronous <see cref="QueryRequest" /> to the server.
		/// </summary>
		/// <param name="request">The <see cref="QueryRequest" /> to send.</param>
		/// <param name="headers">The headers to send with the request.</param>
		/// <param name="deadline">The <see cref="DateTime" /> to stop waiting for the call to finish.</param>
		/// <param name="cancellationToken">The token to cancel the call.</param>
		Task<ScalarValue> ExecuteScalarAsync(QueryRequest request, Metadata headers = null,
			DateTime? deadline = null, CancellationToken cancellationToken = default);

		/// <summary>
		///     Sends a asynchronous <see cref="QueryRequest" /> to the server using the <paramref name="options" />.
		/// </summary>
		/// <param name="request">The <see cref="QueryRequest" /> to send.</param>
		/// <param name="options">Optional call options.</param>
		Task<ScalarValue> ExecuteScalarAsync(QueryRequest request, CallOptions options);

		/// <summary>
		///     Sends a <see cref="NonQueryRequest" /> to the server using the <paramref name="options" />.
		/// </summary>
		/// <param name="request">The <see cref="NonQueryRequest" /> to send.</param>
		/// <param name="options">Optional call options.</param>
		NonQueryResult ExecuteNonQuery(NonQueryRequest request, CallOptions options);

		/// <summary>
		///     Sends a <see cref="NonQueryRequest" /> to the server.
		/// </summary>
		/// <param name="request">The <see cref="NonQueryRequest" /> to send.</param>
		/// <param name="headers">The headers to send with the request.</param>
		/// <param name="deadline">The <see cref="DateTime" /> to stop waiting for the call to finish.</param>
		/// <param name="cancellationToken">The token to cancel the call.</param>
		NonQueryResult ExecuteNonQuery(NonQueryRequest request, Metadata headers = null,
			DateTime? deadline = null, CancellationToken cancellationToken = default);

		/// <summary>
		///     Sends a <see cref="NonQueryRequest" /> to the server.
		/// </summary>
		/// <param name="request">The <see cref="NonQueryRequest" /> to send.</param>
		/// <param name="options">Optional call options.</param>
		Task<NonQueryResult> ExecuteNonQueryAsync(NonQueryRequest request, CallOptions options);

		/// <summary>
		///     Sends a <see cref="NonQueryRequest" /> to the server.
		/// </summary>
		/// <param name="request">The <see cref="NonQueryRequest" /> to send.</param>
		/// <param name="headers">The headers to send with the request.</param>
		/// <param name="deadline">The <see cref="DateTime" /> to stop waiting for the call to finish.</param>
		/// <param name="cancellationToken">The token to cancel the call.</param>
		Task<NonQueryResult> ExecuteNonQueryAsync(NonQueryRequest request, Metadata headers = null,
			DateTime? deadline = null, CancellationToken cancellationToken = default);

		/// <summary>
		///     Sends a request for <see cref="DatabaseMetadata" />.
		/// </summary>
		/// <param name="headers">The headers to send with the request.</param>
		/// <param name="deadline">The <see cref="DateTime" /> to stop waiting for the call to finish.</param>
		/// <param name="cancellationToken">The token to cancel the call.</param>
		DatabaseMetadata GetDatabaseMetadata(Metadata headers = null, DateTime? deadline = null,
			CancellationToken cancellationToken = default);

		/// <summary>
		///     Sends a request for <see cref="DatabaseMetadata" /> using the <paramref name="options" />.
		/// </summary>
		/// <param name="options">Optional call options.</param>
		DatabaseMetadata GetDatabaseMetadata(CallOptions options);

		/// <summary>
		///     Sends an async request for <see cref="DatabaseMetadata" />.
		/// </summary>
		/// <param name="headers">The headers to send with the request.</param>
		/// <param name="deadline">The <see cref="DateTime" /> to stop waiting for the call to finish.</param>
		/// <param name="cancellationToken">The token to cancel the call.</param>
		Task<DatabaseMetadata> GetDatabaseMetadataAsync(Metadata headers = null, DateTime? deadline = null,
			CancellationToken cancellationToken = default);

		/// <summary>
		///     Sends an async request for <see cref="DatabaseMetadata" /> using the <paramref name="options" />.
		/// </summary>
		/// <param name="options">Optional call options.</param>
		Task<DatabaseMetadata> GetDatabaseMetadataAsync(CallOptions options);

		/// <summary>
		///     Sends a <see cref="GetSchemaRequest" /> to the server.
		/// </summary>
		/// <param name="request">The <see cref="GetSchemaRequest" /> to send.</param>
		/// <param name="headers">The headers to send with the request.</param>
		/// <param name="deadline">The <see cref="DateTime" /> to stop waiting for the call to finish.</param>
		/// <param name="cancellationToken">The token to cancel the call.</param>
		IAsyncStreamReader<QueryResult> GetSchema(GetSchemaRequest request, Metadata headers = null,
			DateTime? deadline = null, CancellationToken cancellationToken = default);

		/// <summary>
		///     Sends a <see cref="GetSchemaRequest" /> to the server using the <paramref name="options" />.
		/// </summary>
		/// <param name="request">The <see cref="GetSchemaRequest" /> to send.</param>
		/// <param name="options">Optional call options.</param>
		IAsyncStreamReader<QueryResult> GetSchema(GetSchemaRequest request, CallOptions options);
	}
}
