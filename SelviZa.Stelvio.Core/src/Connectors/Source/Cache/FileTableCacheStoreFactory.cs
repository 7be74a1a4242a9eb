/*
 * Builds a file-backed table cache for each settings entry. Each cache lives in its own folder
 * under the application's caches folder, named from the settings Id and Name joined by a hyphen.
 */
namespace SelviZa.Stelvio.Core.Connectors.Source.Cache
{
	using System;
	using System.IO.Abstractions;
	using Configuration;
	using SelviZa.Stelvio.Core.IO;

	public class FileTableCacheStoreFactory : ITableCacheStoreFactory
	{
		private const string CACHES_DIRECTORY_NAME = "caches";

		private readonly IApplicationPath _applicationPath;
		private readonly IFileSystem _fileSystem;
		private readonly ISerializer _serializer;

		public FileTableCacheStoreFactory(IApplicationPath applicationPath, IFileSystem fileSystem, ISerializer serializer)
		{
			_applicationPath = applicationPath ?? throw new ArgumentNullException(nameof(applicationPath));
			_fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
			_serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
		}

		public ITableCacheStore Create(SettingsBase settings)
		{
			// For example, Id 7 and Name Crm give the folder caches/7-Crm, and two settings with
			// the same Id and Name share one folder.
			var cacheDirectory = GetCacheDirectory(_applicationPath, _fileSystem, settings.Id + "-" + settings.Name);
			return new FileTableCacheStore(cacheDirectory, _serializer);
		}

		private static IDirectoryInfo GetCacheDirectory(IApplicationPath applicationPath, IFileSystem fileSystem, string id)
		{
			var cachesDirectoryPath = applicationPath.GetFolder(CACHES_DIRECTORY_NAME);
			var cacheDirectoryPath = fileSystem.Path.Combine(cachesDirectoryPath, id);
			// The per-settings folder is only described here, and FileTableCacheStore creates it
			// on its first write.
			return fileSystem.DirectoryInfo.FromDirectoryName(cacheDirectoryPath);
		}
	}
}
