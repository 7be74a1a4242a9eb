/*
 * Declares an async cache for a single collection of tables, with get, set and clear operations.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SelviZa.Stelvio.Core.Connectors.Source.Cache
{
    public interface ITableNameCacheStore
    {
        Task<ClearCacheResponse> ClearCacheAsync();

        Task<IReadOnlyCollection<Replication.Table>> GetTableNamesCacheAsync();

        Task SetTableNamesCacheAsync(IReadOnlyCollection<Replication.Table> value);
    }
}
