/*
 * Keeps cached tables in a concurrent dictionary keyed by table name for the life of the store
 * instance, with nothing written to disk.
 */
namespace SelviZa.Stelvio.Core.Connectors.Source.Cache
{
	using System;
	using System.Collections.Concurrent;
	using System.Threading.Tasks;
	using SelviZa.Stelvio.Core.Replication;

	public class MemoryTableCacheStore : ITableCacheStore
	{
		private readonly ConcurrentDictionary<string, Table> _tablesCache = new ConcurrentDictionary<string, Table>();

		/// <inheritdoc />
		public Task<ClearCacheResponse> ClearCacheAsync()
		{
			_tablesCache.Clear();
			return Task.FromResult(new ClearCacheResponse());
		}

		/// <inheritdoc />
		public Task SetTableAsync(string tableName, Table table)
		{
			if (string.IsNullOrWhiteSpace(tableName))
			{
				throw new ArgumentException("Value cannot be null or whitespace.", nameof(tableName));
			}

			// Setting an existing name overwrites the earlier table, and a null table is rejected
			// before anything is stored.
			_tablesCache[tableName] = table ?? throw new ArgumentNullException(nameof(table));
			return Task.CompletedTask;
		}

		/// <inheritdoc />
		public Task<(bool success, Table table)> TryGetTableAsync(string tableName)
		{
			if (string.IsNullOrWhiteSpace(tableName))
			{
				throw new ArgumentException("Value cannot be null or whitespace.", nameof(tableName));
			}

			// The dictionary uses the default case-sensitive comparer, so Orders and orders are
			// separate entries.
			if (_tablesCache.TryGetValue(tableName, out var table) && table != null)
			{
				return Task.FromResult((true, table));
			}

			return Task.FromResult<(bool success, Table table)>((false, default));
		}
	}
}
