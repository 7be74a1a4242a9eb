/*
 * Maps names to folders under a "tmp" folder in the application folder, as directory objects that
 * are not created on disk.
 */
namespace SelviZa.Stelvio.Core.IO
{
    using System;
    using System.IO.Abstractions;
    using System.Linq;

    public class TempDirectoryProvider : ITempDirectoryProvider
    {
        private readonly IFileSystem _fileSystem;

        private readonly IDirectoryInfo _tempRootDirectory;

        public TempDirectoryProvider(IFileSystem fileSystem, IApplicationPath applicationPath)
        {
            if (applicationPath == null) throw new ArgumentNullException(nameof(applicationPath));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            // Calling GetFolder here creates the application folder if needed, but not the "tmp"
            // folder under it.
            var path = applicationPath.GetFolder();
            _tempRootDirectory = _fileSystem.DirectoryInfo.FromDirectoryName(_fileSystem.Path.Combine(path, "tmp"));
        }

        public IDirectoryInfo GetTempDirectory(params string[] paths)
        {
            if (paths == null) throw new ArgumentNullException(nameof(paths));
            // The tmp root goes first so every result sits under it: ("a", "b") gives tmp/a/b, and
            // an empty array gives tmp itself.
            var pathsCombined = new[] { _tempRootDirectory.FullName }.Concat(paths).ToArray();
            var fullPath = _fileSystem.Path.Combine(pathsCombined);
            return _fileSystem.DirectoryInfo.FromDirectoryName(fullPath);
        }
    }
}
