/*
 * Holds one in-memory list of tables behind a lock, replaced whole on each set and read back as a
 * read-only view.
 */
namespace SelviZa.Stelvio.Core.Connectors.Source.Cache
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Threading.Tasks;
	using SelviZa.Stelvio.Core.Replication;

	public class MemoryTableNameCacheStore : ITableNameCacheStore
	{
		private readonly object _tableNamesCacheLock = new object();
		private List<Table> _tableNamesCache = new List<Table>();

		/// <inheritdoc />
		public Task<ClearCacheResponse> ClearCacheAsync()
		{
			lock (_tableNamesCacheLock)
			{
				_tableNamesCache.Clear();
			}

			return Task.FromResult(new ClearCacheResponse());
		}

		public Task SetTableNamesCacheAsync(IReadOnlyCollection<Table> value)
		{
			lock (_tableNamesCacheLock)
			{
				// Copies the input, so later changes to the caller's collection do not reach the
				// cache, and a null value throws.
				_tableNamesCache = value.ToList();
			}

			return Task.CompletedTask;
		}

		/// <inheritdoc />
		public Task<IReadOnlyCollection<Table>> GetTableNamesCacheAsync()
		{
			lock (_tableNamesCacheLock)
			{
				// The view wraps the current list, so a later set leaves an earlier view
				// unchanged, while ClearCacheAsync empties it in place.
				return Task.FromResult<IReadOnlyCollection<Table>>(
					new ReadOnlyCollection<Table>(_tableNamesCache));
			}
		}
	}
}
