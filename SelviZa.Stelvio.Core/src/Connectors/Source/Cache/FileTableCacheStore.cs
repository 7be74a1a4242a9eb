/*
 * Persists each table as its own serialized .json file, named after the table, in one cache
 * directory. Each table name gets a reader-writer lock, created on first use and kept in a
 * concurrent dictionary, so lookups of a table can overlap while a write to it is exclusive.
 * Exceptions inside the locked sections are handed to OnException instead of reaching the caller.
 */
namespace SelviZa.Stelvio.Core.Connectors.Source.Cache
{
	using System;
	using System.Collections.Concurrent;
	using System.IO.Abstractions;
	using System.Threading;
	using System.Threading.Tasks;
	using Configuration;
	using SelviZa.Stelvio.Core.Replication;

	public class FileTableCacheStore : ITableCacheStore
	{
		private readonly IDirectoryInfo _cacheDirectory;
		private readonly IFileSystem _fileSystem;
		private readonly ISerializer _serializer;

		/// <summary>
		/// Keyed by the same name used for the file, so work on different tables does not contend.
		/// </summary>
		private readonly ConcurrentDictionary<string, ReaderWriterLockSlim> _locks =
			new ConcurrentDictionary<string, ReaderWriterLockSlim>();

		public FileTableCacheStore(IDirectoryInfo cacheDirectory, ISerializer serializer)
		{
			_cacheDirectory = cacheDirectory ?? throw new ArgumentNullException(nameof(cacheDirectory));
			_serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
			// All file operations use the directory's own file system, keeping the store on the
			// same abstraction as its folder.
			_fileSystem = _cacheDirectory.FileSystem;
		}

		public Task<ClearCacheResponse> ClearCacheAsync()
		{
			// Refresh so a directory created after construction is seen, and only .json files are
			// deleted, leaving other files and the directory itself in place.
			_cacheDirectory.Refresh();
			if (_cacheDirectory.Exists)
			{
				var files = _cacheDirectory.GetFiles("*.json");
				foreach (var fileInfo in files)
				{
					fileInfo.Delete();
				}
			}

			return Task.FromResult(new ClearCacheResponse());
		}

		/// <inheritdoc />
		public Task SetTableAsync(string tableName, Table table)
		{
			if (table == null)
			{
				throw new ArgumentNullException(nameof(table));
			}

			if (string.IsNullOrWhiteSpace(tableName))
			{
				throw new ArgumentException("Value cannot be null or whitespace.", nameof(tableName));
			}

			// The write lock shuts out readers of this table in this store, so a lookup does not
			// read the file while it is being replaced.
			var readerWriterLockSlim = _locks.GetOrAdd(tableName, _ => CreateLock());
			readerWriterLockSlim.EnterWriteLock();
			try
			{
				var cacheFile = GetTableCacheFile(tableName);

				if (!cacheFile.Directory.Exists)
				{
					cacheFile.Directory.Create();
				}

				if (cacheFile.Exists)
				{
					cacheFile.Delete();
				}

				var tableStr = _serializer.Serialize(table);
				_fileSystem.File.WriteAllText(cacheFile.FullName, tableStr);
			}
			catch (Exception exception)
			{
				OnException(exception);
			}
			finally
			{
				readerWriterLockSlim.ExitWriteLock();
			}

			return Task.CompletedTask;
		}

		/// <inheritdoc />
		public Task<(bool success, Table table)> TryGetTableAsync(string tableName)
		{
			if (string.IsNullOrWhiteSpace(tableName))
			{
				throw new ArgumentException("Value cannot be null or whitespace.", nameof(tableName));
			}

			// The read lock lets lookups of the same table run together while any write waits.
			var readerWriterLockSlim = _locks.GetOrAdd(tableName, _ => CreateLock());
			readerWriterLockSlim.EnterReadLock();
			try
			{
				var cacheFile = GetTableCacheFile(tableName);
				if (cacheFile.Exists)
				{
					var tableStr = _cacheDirectory.FileSystem.File.ReadAllText(cacheFile.FullName);

					try
					{
						var table = _serializer.Deserialize<Table>(tableStr);
						return Task.FromResult((true, table));
					}
					catch // Ignore, since it probably just means that we were writing to the cache during read. We just continue as if nothing happened.
					{
						// A file that fails to deserialize is deleted, so the next lookup is a
						// miss and the caller fetches and re-caches the table.
						cacheFile.Delete();
					}
				}
			}
			catch (Exception exception)
			{
				OnException(exception);
			}
			finally
			{
				readerWriterLockSlim.ExitReadLock();
			}

			// Reached when the file is absent, failed to parse or failed to read, which the caller
			// treats as a cache miss.
			return Task.FromResult<(bool success, Table table)>((false, default));
		}

		private static ReaderWriterLockSlim CreateLock()
		{
			return new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
		}

		private IFileInfo GetTableCacheFile(string tableName)
		{
			var fileSystem = _cacheDirectory.FileSystem;
			// The raw table name becomes the file name, so Orders maps to Orders.json in the cache
			// directory.
			var cacheFilePath = fileSystem.Path.Combine(_cacheDirectory.FullName, tableName + ".json");
			return fileSystem.FileInfo.FromFileName(cacheFilePath);
		}

		private void OnException(Exception exception)
		{
		}
	}
}
