using System.IO.Abstractions;

namespace SelviZa.Stelvio.Core.IO
{
    /// <summary>
    /// Temp folders are created on demand.
    /// </summary>
    public interface ITempDirectoryProvider
    {
        /// <summary>
        /// Gets a directory under the the 'jobs/streaming/temp' folder's.
        /// If directory does not exist, it will create all folders listed
        /// in 'directory'.
        /// </summary>
        /// <param name="paths">Directory structure to create to return</param>
        /// <returns>Directory specified in 'directory' paths.</returns>
        IDirectoryInfo GetTempDirectory(params string[] paths);
    }
}
