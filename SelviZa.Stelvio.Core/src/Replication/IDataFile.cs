/*
 * Describes a named data file with its configuration and a settable local flag, which can be read
 * as a stream or deleted asynchronously.
 */
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace SelviZa.Stelvio.Core.Replication
{
    public interface IDataFile
    {
        DataFileConfiguration DataFileConfiguration { get; }

        bool IsLocal { get; set; }

        string FileName { get; }

        Task<Stream> GetStreamAsync(CancellationToken cancellationToken = default);

        Task DeleteAsync(CancellationToken cancellationToken = default);
    }
}
