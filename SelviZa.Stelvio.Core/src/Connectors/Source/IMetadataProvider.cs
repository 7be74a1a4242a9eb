/*
 * Declares cancellable async access to source metadata: listing tables, loading the tables for a
 * set of names, and clearing the metadata cache with a ClearCacheResponse as the outcome. Table
 * results come back as read-only collections.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using SelviZa.Stelvio.Core.Replication;

namespace SelviZa.Stelvio.Core.Connectors.Source
{
    public interface IMetadataProvider
    {
        /// <summary>
        /// Clears metadata cache.
        /// </summary>
        Task<ClearCacheResponse> ClearCacheAsync(CancellationToken cancellationToken = default);

        Task<IReadOnlyCollection<Table>> GetTableNamesAsync(CancellationToken cancellationToken = default);

        Task<IReadOnlyCollection<Table>> GetTablesAsync(IEnumerable<string> tableNames, CancellationToken cancellationToken = default);
    }
}
