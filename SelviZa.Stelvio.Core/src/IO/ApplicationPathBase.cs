/*
 * Resolves folders and file paths under a root supplied by a subclass, and creates each folder on
 * disk the first time it is asked for. GetFolder() fixes and caches the root, and GetFolder(path)
 * and GetFile both build on it.
 */
namespace SelviZa.Stelvio.Core.IO
{
    using System;
    using System.IO;
    using System.IO.Abstractions;

    public abstract class ApplicationPathBase : IApplicationPath
    {
        private readonly IFileSystem _fileSystem;

        private string _appPath;

        protected ApplicationPathBase(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
        }

        public string GetFolder()
        {
            // The root is read and created only on the first call. Later calls return the cached
            // string without checking the disk again.
            if (_appPath == null)
            {
                _appPath = GetRootPath();
                if (!_fileSystem.Directory.Exists(_appPath))
                {
                    _fileSystem.Directory.CreateDirectory(_appPath);
                }
            }

            return _appPath;
        }

                public string GetFolder(string path)
        {
            // A null or whitespace subfolder becomes empty, so the combined path is just the root
            // folder.
            if (string.IsNullOrWhiteSpace(path))
                path = string.Empty;

            var folder = _fileSystem.DirectoryInfo.FromDirectoryName(_fileSystem.Path.Combine(GetFolder(), path));
            if (!folder.Exists)
            {
                folder.Create();
            }

            return folder.FullName;
        }

        public string GetFile(string path, string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentNullException(nameof(fileName));

            // The folder is created if missing, but the file itself is not; only its full path is
            // returned.
            var file = _fileSystem.FileInfo.FromFileName(_fileSystem.Path.Combine(GetFolder(path), fileName));
            return file.FullName;
        }

        protected internal abstract string GetRootPath();
    }
}
