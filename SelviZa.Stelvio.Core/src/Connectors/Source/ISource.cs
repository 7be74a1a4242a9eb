/*
 * Extends metadata access with query execution and deleted-record lookups, each driven by a
 * QueryRunRequest, plus a settable connector type name. Of this interface's own methods, only the
 * record-type lookup takes no cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

using SelviZa.Stelvio.Core.Replication;

namespace SelviZa.Stelvio.Core.Connectors.Source
{
    public interface ISource : IMetadataProvider
    {
        /// <summary>
        /// Defines the name of connector type.
        /// </summary>
        string ConnectorTypeName { get; set; }

        Task<DeletedRecordsInfo> GetDeletedRecordsInfoAsync(QueryRunRequest queryRunRequest, CancellationToken cancellationToken = default);

        Task<DeletedRecordsInfo.RecordType> GetDeletedRecordsTypeAsync(QueryRunRequest queryRunRequest);

        Task<QueryRunResponse> RunQueryAsync(QueryRunRequest queryRunRequest, CancellationToken cancellationToken = default);
    }
}
