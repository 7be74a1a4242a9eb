using System;
using System.IO;
using System.Linq;

namespace GartaDex
{
    /// <summary>
    /// File name and path helpers.
    /// </summary>
    public static class FileUtility
    {
        /// <summary>
        /// The longest full path Windows accepts without the long-path prefix.
        /// </summary>
        private const int MaxPathLength = 259;

        /// <summary>
        /// The path itself when no file has it yet, else "name (2).ext", "name (3).ext" … the
        /// first one not taken.
        /// </summary>
        public static string GetUniqueFileName(string path)
        {
            if (!File.Exists(path))
                return path;

            var directory = Path.GetDirectoryName(path) ?? string.Empty;
            var name = Path.GetFileNameWithoutExtension(path);
            var extension = Path.GetExtension(path);
            for (var number = 2; ; number++)
            {
                var candidate = Path.Combine(directory, $"{name} ({number}){extension}");
                if (!File.Exists(candidate))
                    return candidate;
            }
        }

        /// <summary>
        /// True when the file exists and another handle keeps it from being opened exclusively.
        /// </summary>
        public static bool FileIsInUse(string path)
        {
            if (!File.Exists(path))
                return false;
            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    return false;
            }
            catch (IOException)
            {
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
        }

        /// <summary>
        /// False for UNC paths and for paths on network drives.
        /// </summary>
        public static bool PathIsLocal(string path)
        {
            if (string.IsNullOrEmpty(path) || path.StartsWith(@"\\") || path.StartsWith("//"))
                return false;
            var root = Path.GetPathRoot(Path.GetFullPath(path));
            if (string.IsNullOrEmpty(root))
                return false;
            try
            {
                return new DriveInfo(root).DriveType != DriveType.Network;
            }
            catch (ArgumentException)
            {
                return true;
            }
        }

        /// <summary>
        /// The UNC form of a path on a mapped network drive; other paths come back unchanged.
        /// </summary>
        public static string ConvertToUNC(string path)
        {
            if (string.IsNullOrEmpty(path) || PathIsLocal(path) || path.StartsWith(@"\\"))
                return path;
            var root = Path.GetPathRoot(path);
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Network\" + root.TrimEnd('\\', ':')))
            {
                var remotePath = key?.GetValue("RemotePath") as string;
                return string.IsNullOrEmpty(remotePath) ? path : Path.Combine(remotePath, path.Substring(root.Length));
            }
        }

        /// <summary>
        /// Shortens the file name (keeping the extension) so that the full path fits MAX_PATH.
        /// </summary>
        public static string TruncatePath(string path)
        {
            if (string.IsNullOrEmpty(path) || path.Length <= MaxPathLength)
                return path;
            var directory = Path.GetDirectoryName(path) ?? string.Empty;
            var extension = Path.GetExtension(path);
            var name = Path.GetFileNameWithoutExtension(path);
            var room = MaxPathLength - directory.Length - 1 - extension.Length;
            if (room <= 0)
                return path;
            return Path.Combine(directory, name.Substring(0, Math.Min(name.Length, room)) + extension);
        }

        /// <summary>
        /// The name with every character a file name may not hold replaced by "_".
        /// </summary>
        public static string CleanFilename(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return fileName;
            var invalid = Path.GetInvalidFileNameChars();
            return new string(fileName.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// The visible characters a file name may not hold, separated by spaces, for messages.
        /// </summary>
        public static string GetInvalidFileNameCharactersString()
        {
            return string.Join(" ", Path.GetInvalidFileNameChars().Where(c => !char.IsControl(c)));
        }
    }
}
