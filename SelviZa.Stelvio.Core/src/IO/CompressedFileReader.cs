/*
 * Routes compressed-file requests to a reader chosen by the data file's extension. Both public
 * methods look up the reader first and then hand the same arguments on to it unchanged.
 */
namespace SelviZa.Stelvio.Core.IO
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Replication;

    public class CompressedFileReader : ICompressedFileReader
    {
        private const char FILE_EXTENSION_SEPARATOR = '.';

        private readonly IDictionary<string, ICompressedFileReader> _compressedFileReaders;
        
        public CompressedFileReader(IDictionary<string, ICompressedFileReader> compressedFileReaders)
        {
            _compressedFileReaders = compressedFileReaders ?? throw new ArgumentNullException(nameof(compressedFileReaders));
        }

        public Task<IEnumerable<string>> GetEntryFileNamesAsync(IDataFile dataFile, CancellationToken cancellationToken = default)
        {
            var compressedFileReader = GetReader(dataFile);
            return compressedFileReader.GetEntryFileNamesAsync(dataFile, cancellationToken);
        }

        public Task<Stream> GetDecompressedStreamAsync(IDataFile dataFile, string entryName, CancellationToken cancellationToken = default)
        {
            var compressedFileReader = GetReader(dataFile);
            return compressedFileReader.GetDecompressedStreamAsync(dataFile, entryName, cancellationToken);
        }

        private ICompressedFileReader GetReader(IDataFile dataFile)
        {
            // Takes the text after the last dot, so "orders.csv.gz" gives "gz". A name without a
            // dot yields the whole name, which then has to match a key itself.
            var fileExtension = dataFile.FileName.Split(FILE_EXTENSION_SEPARATOR).Last();
            // Key matching follows whatever comparer the injected dictionary was built with.
            if (!_compressedFileReaders.TryGetValue(fileExtension, out var compressedFileReader))
            {
                throw new NotSupportedException("Compressed file extension not supported " + dataFile.FileName);
            }

            return compressedFileReader;
        }
    }
}
