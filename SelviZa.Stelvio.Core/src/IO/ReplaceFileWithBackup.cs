/*
 * Replaces a file as one step with a backup in between. The caller asks for a working file name,
 * writes the new content there, then disposes the object. Dispose renames the original to a
 * backup, moves the working file into its place and deletes the backup. If any of that fails, it
 * puts the backup back, deletes the working file and rethrows.
 */
namespace SelviZa.Stelvio.Core.IO
{
    using System;
    using System.IO.Abstractions;

    public sealed class ReplaceFileWithBackup : IReplaceFileWithBackup
    {
        private const string BAK_FILE_SUFFIX = ".bak";
        private const string TEMP_FILE_SUFFIX = ".tmp";
        
        public ReplaceFileWithBackup(IFileSystem fileSystem, string originalFile)
        {
            FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            OriginalFile = originalFile ?? throw new ArgumentNullException(nameof(originalFile));
        }

        public void Dispose()
        {
            var file = FileSystem.File;
            // The original is only moved aside when a working file exists to replace it, so
            // disposing without writing anything leaves the original untouched.
            if (file.Exists(OriginalFile) && file.Exists(TempWorkingFile))
            {
                TempBackupFile = GetTempFilePath(OriginalFile, BAK_FILE_SUFFIX);
                file.Move(OriginalFile, TempBackupFile);
            }

            try
            {
                if (file.Exists(TempWorkingFile))
                {
                    file.Move(TempWorkingFile, OriginalFile);
                }

                if (file.Exists(TempBackupFile))
                {
                    file.Delete(TempBackupFile);
                }
            }
            catch
            {
                // Fall back
                if (file.Exists(OriginalFile))
                {
                    file.Delete(OriginalFile);
                }

                if (file.Exists(TempBackupFile))
                {
                    file.Move(TempBackupFile, OriginalFile);
                }

                if (file.Exists(TempWorkingFile))
                {
                    file.Delete(TempWorkingFile);
                }

                // Re-throw, caller is made aware
                throw;
            }
        }

        public string GetWorkingFileName()
        {
            // The name is chosen now, so it avoids only files that exist at this moment. The
            // caller has to create the file before Dispose for the swap to happen.
            TempWorkingFile = GetTempFilePath(OriginalFile, TEMP_FILE_SUFFIX);
            return TempWorkingFile;
        }

        private IFileSystem FileSystem { get; }

        private string OriginalFile { get; }
        private string TempBackupFile { get; set; }
        private string TempWorkingFile { get; set; }

        private string GetTempFilePath(string fileName, string suffix)
        {
            var newFileCandidate = fileName + suffix;
            var ctr = 1;
            // Example: for "a.csv" with ".tmp", the candidates are "a.csv.tmp", then "a.csv.tmp1",
            // "a.csv.tmp2", and so on, until one does not exist.
            while (FileSystem.File.Exists(newFileCandidate))
            {
                newFileCandidate = $"{fileName}{suffix}{ctr++}";
            }

            return newFileCandidate;
        }
    }
}
