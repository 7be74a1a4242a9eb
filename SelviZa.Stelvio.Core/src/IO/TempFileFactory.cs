/*
 * Creates a temp file object in a per-purpose folder under the temp root, creating the folder if
 * needed. The name is unique enough for use here and is made from the local time plus a random
 * hash.
 */
namespace SelviZa.Stelvio.Core.IO
{
    using System;
    using System.IO.Abstractions;

    public class TempFileFactory : ITempFileFactory
    {
        private readonly ITempDirectoryProvider _tempDirectoryProvider;

        public TempFileFactory(ITempDirectoryProvider tempDirectoryProvider)
        {
            _tempDirectoryProvider = tempDirectoryProvider ?? throw new ArgumentNullException(nameof(tempDirectoryProvider));
        }

        public ITempFile Create(string purpose)
        {
            var tempPath = _tempDirectoryProvider.GetTempDirectory(purpose);
            if (!tempPath.Exists)
            {
                tempPath.Create();
            }

            // A 17-digit local timestamp down to milliseconds, then the lowercase hex hash of a
            // new GUID with no padding. The file itself is not created here.
            var tempFileName = $"{DateTime.Now:yyyyMMddHHmmssfff}-{Guid.NewGuid().GetHashCode():x}.tmp";
            var fullPath = tempPath.FileSystem.Path.Combine(tempPath.FullName, tempFileName);
            return new TempFile(tempPath.FileSystem, fullPath);
        }
    }
}
