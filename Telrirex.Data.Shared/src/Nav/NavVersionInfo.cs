/*
 * Reads a file's version resource once at construction and exposes its parts as numbers. Equality
 * covers major, minor, revision and build only.
 */
using System.Diagnostics;

namespace Telrirex.Data.Shared.Nav
{
    internal class NavVersionInfo
    {
        /// <summary>
        /// FileVersionInfo.GetVersionInfo throws FileNotFoundException when the path does not
        /// exist.
        /// </summary>
        public NavVersionInfo(string filePath)
        {
            VersionInfo = FileVersionInfo.GetVersionInfo(filePath);
        }

        private FileVersionInfo VersionInfo { get; }

        public string FileVersion
        {
            get { return VersionInfo.FileVersion; }
        }

        public int MajorVersion
        {
            get { return VersionInfo.FileMajorPart; }
        }

        public int MinorVersion
        {
            get { return VersionInfo.FileMinorPart; }
        }

        public int Revision
        {
            get { return MajorVersion >= 5 ? VersionInfo.FilePrivatePart : VersionInfo.FileBuildPart; }
        }

        public int Build
        {
            get { return MajorVersion >= 5 ? VersionInfo.FileBuildPart : VersionInfo.FilePrivatePart; }
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var info = (NavVersionInfo)obj;

            return MajorVersion == info.MajorVersion
                && MinorVersion == info.MinorVersion
                && Revision == info.Revision
                && Build == info.Build;
        }

        public override int GetHashCode()
        {
            return 0 ^ MajorVersion.GetHashCode() ^ MinorVersion.GetHashCode() ^ Revision.GetHashCode() ^ Build.GetHashCode();
        }
    }
}
