/*
 * Declares an async per-table cache keyed by table name, with set, try-get and clear operations.
 */
using System.Threading.Tasks;

namespace SelviZa.Stelvio.Core.Connectors.Source.Cache
{
    public interface ITableCacheStore
    {
        Task<ClearCacheResponse> ClearCacheAsync();

        Task SetTableAsync(string tableName, Replication.Table table);

        Task<(bool success, Replication.Table table)> TryGetTableAsync(string tableName);
    }
}
