/*
 * Treats a gzip file as an archive with one entry, whose name is the file name cut before ".gz".
 * It opens that entry by wrapping the file's stream in a decompressing GZipStream.
 */
namespace SelviZa.Stelvio.Core.IO
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Replication;

    public class GZipFileReader : ICompressedFileReader
    {
        public Task<Stream> GetDecompressedStreamAsync(IDataFile dataFile, string entryName, CancellationToken cancellationToken = default)
        {
            if (dataFile == null) throw new ArgumentNullException(nameof(dataFile));
            if (string.IsNullOrWhiteSpace(entryName)) throw new ArgumentException("Value cannot be null or whitespace.", nameof(entryName));

            // Arguments are checked in this non-async method so bad input throws at the call
            // instead of inside the returned task.
            return InternalDecompressedStreamAsync(dataFile, entryName, cancellationToken);
        }

        private static async Task<Stream> InternalDecompressedStreamAsync(IDataFile dataFile, string entryName, CancellationToken cancellationToken)
        {
            // The entry name has to be an ordinal prefix of the file name, as the name from
            // GetEntryFileNamesAsync is.
            if (!dataFile.FileName.StartsWith(entryName, StringComparison.Ordinal))
                throw new InvalidOperationException("Entry " + entryName + " does not exist in gzip file '" + dataFile.FileName + "'");

            var stream = await dataFile.GetStreamAsync(cancellationToken);
            // The GZipStream is built without leaveOpen, so disposing it also disposes the file's
            // stream.
            return new GZipStream(stream, CompressionMode.Decompress);
        }

        public Task<IEnumerable<string>> GetEntryFileNamesAsync(IDataFile dataFile, CancellationToken cancellationToken = default)
        {
            if (dataFile == null) throw new ArgumentNullException(nameof(dataFile));
            
            // Keeps the text before the first ".gz": "orders.csv.gz" gives "orders.csv", and a
            // name without ".gz" is returned unchanged.
            return Task.FromResult(new[] { dataFile.FileName.Split(new[] { ".gz" }, StringSplitOptions.None)[0] }.AsEnumerable());
        }
    }
}
