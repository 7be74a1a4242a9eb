/*
 * Declares async reading of a data file as an archive: listing its entry names and opening a
 * decompressed stream for one named entry, both cancellable.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SelviZa.Stelvio.Core.Replication;

namespace SelviZa.Stelvio.Core.IO
{
    public interface ICompressedFileReader
    {
        Task<Stream> GetDecompressedStreamAsync(IDataFile dataFile, string entryName, CancellationToken cancellationToken = default);

        Task<IEnumerable<string>> GetEntryFileNamesAsync(IDataFile dataFile, CancellationToken cancellationToken = default);
    }
}
