/*
 * Wraps another metadata provider with a per-table cache. Table lookups are served from the cache
 * store where possible, and only the names not found are fetched from the wrapped provider and
 * then written back to the store. Listing table names always goes straight to the wrapped
 * provider. Clearing clears the wrapped provider before the store and returns the store's
 * response.
 */
namespace SelviZa.Stelvio.Core.Connectors.Source.Cache
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using SelviZa.Stelvio.Core.Replication;
	using SelviZa.Stelvio.Logging.Abstractions;

	public class CacheMetadataProvider : IMetadataProvider
	{
		private readonly ITableCacheStore _cacheStore;
		private readonly ILog _logger;
		private readonly IMetadataProvider _metadataProvider;

		public CacheMetadataProvider(IMetadataProvider metadataProvider,
			ITableCacheStore cacheStore, ILog logger)
		{
			_metadataProvider = metadataProvider ?? throw new ArgumentNullException(nameof(metadataProvider));
			_cacheStore = cacheStore ?? throw new ArgumentNullException(nameof(cacheStore));
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
		}

		/// <inheritdoc />
		public async Task<ClearCacheResponse> ClearCacheAsync(CancellationToken cancellationToken = default)
		{
			await _metadataProvider.ClearCacheAsync(cancellationToken);
			return await _cacheStore.ClearCacheAsync();
		}

		/// <inheritdoc />
		public Task<IReadOnlyCollection<Table>> GetTableNamesAsync(CancellationToken cancellationToken = default)
		{
			return _metadataProvider.GetTableNamesAsync(cancellationToken);
		}

		/// <inheritdoc />
		public async Task<IReadOnlyCollection<Table>> GetTablesAsync(IEnumerable<string> tableNames,
			CancellationToken cancellationToken = default)
		{
			var result = new List<Table>();
			var missingTableNames = new List<string>();
			var tableNamesList = tableNames.ToList();

			// Empty collection equals params not set.
			if (!tableNamesList.Any())
			{
				var tableNamesCollection = await GetTableNamesAsync(cancellationToken);
				tableNamesList = tableNamesCollection.Select(table => table.Name).ToList();
			}

			foreach (var tableName in tableNamesList)
			{
				var (success, table) = await _cacheStore.TryGetTableAsync(tableName);
				if (success)
				{
					Log($"Found {tableName} in cache. Using cache.");
					result.Add(table);
				}
				else
				{
					Console.WriteLine($"Did not find {tableName} in cache. Fetching live.");
					missingTableNames.Add(tableName);
				}
			}

			// fetch missing from registry and add to cache.
			if (missingTableNames.Any())
			{
				// Cache misses go to the wrapped provider in one batched call. For example, asking
				// for A, B and C with only A cached fetches just B and C, and the result lists A
				// first and the fetched tables after it.
				var tables = await _metadataProvider.GetTablesAsync(missingTableNames, cancellationToken);
				foreach (var table in tables)
				{
					Log($"Caching table: {table.Name}");
					await _cacheStore.SetTableAsync(table.Name, table);
					result.Add(table);
				}
			}

			return result;
		}

		private void Log(string message)
		{
			_logger?.Event(LogEventLevel.Detailed, message);
		}
	}
}
