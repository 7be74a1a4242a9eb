using Polly;
using System.IO;
using System.IO.Abstractions;
using System.IO.Compression;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using SelviZa.Stelvio.Core.Replication;

namespace SelviZa.Stelvio.Core.IO
{
   /// <summary>
   /// Responsible for reading compressed ZIP files.
   /// </summary>
   public class ZipFileReader : ICompressedFileReader
   {
      #region ICompressedFileReader implementation

      /// <summary>
      /// Retrieves the names of all the entries in the specified data file.
      /// </summary>
      public Task<System.Collections.Generic.IEnumerable<string>> GetEntryFileNamesAsync(
         IDataFile dataFile,
         CancellationToken cancellationToken = default(CancellationToken))
      {
         // Validation runs here, outside the async helper, so a null data file throws straight
         // away instead of being tucked into the returned task.
         if (dataFile == null)
         {
            throw new System.ArgumentNullException("dataFile");
         }

         return InternalEntryFileNamesAsync(dataFile, cancellationToken);
      }

      /// <summary>
      /// Decompresses the specified entry to a stream.
      /// </summary>
      public Task<Stream> GetDecompressedStreamAsync(IDataFile dataFile, string entryName, CancellationToken cancellationToken = default(CancellationToken))
      {
         // Both checks run before any stream is opened, so bad arguments throw synchronously and
         // leave nothing to dispose.
         if (dataFile == null)
         {
            throw new System.ArgumentNullException("dataFile");
         }
         if (string.IsNullOrWhiteSpace(entryName))
         {
            throw new System.ArgumentException("Value cannot be null or whitespace.", "entryName");
         }

         return InternalDecompressedStreamAsync(dataFile, entryName, cancellationToken);
      }

      #endregion

      #region Helper methods

      private static async Task<Stream> InternalDecompressedStreamAsync(IDataFile dataFile, string entryName, CancellationToken cancellationToken)
      {
         // Note: If you call the Open() MSDN method to obtain the stream from the zip entry
         // the stream can only be read once since it automatically closes after it has been read.
         // From MSDN: Any changes you make to the stream returned from the Open() method will remain
         // until the ZipArchive is disposed. Every time you call an Open() method, you get a new
         // stream that represents the entry in its original state, exactly as it was when the ZipArchive
         // was first opened on the file. If more than one stream is opened on a given entry at the same time,
         // the results are undefined.

         Stream dataFileStream = await dataFile
                                    .GetStreamAsync(cancellationToken);

         // Add (wrap) different streams (zip file stream and entry stream) in one stream,
         // so any changes in the entry stream (such as reading) will be propagated in
         // the wrapping stream and back to the underlying streams (that way we can 
         // switch between streams without worrying about state)
         // CRITICAL: We need to leave the Zip Archive open in order to support reading of all files.
         var zipArchive = new ZipArchive(dataFileStream, ZipArchiveMode.Read, true);
         // The entry name is matched exactly with ordinal case, and SingleOrDefault throws if two
         // entries share the same full name.
         var zipArchiveEntry = zipArchive
                                 .Entries
                                 .SingleOrDefault(e => e.FullName.Equals(entryName));

         if (zipArchiveEntry == null)
         {
            // Note: We take responsibility for cleaning up the input stream when we encounter an error.
            dataFileStream.Dispose();
            throw new
               ZipEntryNotFoundException(
                  "Entry " + entryName +
                  " does not exist in zip file '" +
                  dataFile.FileName + "'");
         }

         // The archive stays open after this method returns, because the entry stream reads
         // through it and the archive is only disposed together with that stream.
         var decompressedStream = zipArchiveEntry.Open();

         // The returned sub stream is responsible for disposing
         // the zip archive and also the data file stream.
         var streamDisposable =
            new CompositeDisposable(
               zipArchive,
               dataFileStream);

         // The caller owns the returned stream, and disposing it is the only thing that releases
         // the archive and the data file stream.
         return new CustomDisposeStream(
                        decompressedStream,
                        streamDisposable);
      }

      private static async Task<System.Collections.Generic.IEnumerable<string>> InternalEntryFileNamesAsync(
         IDataFile dataFile,
         CancellationToken cancellationToken)
      {
         // Names are copied into an array before the archive and stream are disposed, so the
         // result stays valid after they close.
         using var dataFileStream = await dataFile.GetStreamAsync(cancellationToken);
         using var zipArchive = new ZipArchive(dataFileStream, ZipArchiveMode.Read);
         return zipArchive
                     .Entries
                     .Select(x => x.FullName)
                     .ToArray();
      }

      #endregion
   }
}
