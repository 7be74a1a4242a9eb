/*
 * Performs an "upload" as a local file copy. It checks that the source exists and that a target is
 * given, creates the target's folder when needed, and then overwrites any existing target. The
 * copy runs synchronously, and an already completed task is returned.
 */
namespace SelviZa.Stelvio.Core.IO
{
    using System;
    using System.IO;
    using System.IO.Abstractions;
    using System.Threading;
    using System.Threading.Tasks;
    using Logging.Abstractions;

    public class LocalFileTransferUtility : IFileTransferUtility
    {
        private readonly IFileSystem _fileSystem;
        private readonly ILog _logger;

        public LocalFileTransferUtility(IFileSystem fileSystem, ILog logger)
        {
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            _logger = logger.ForContext(nameof(LocalFileTransferUtility)); 
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        public Task UploadAsync(string sourceFilePath, string targetFilePath, CancellationToken cancellationToken)
        {
            _logger.Event(LogEventLevel.Detailed, "Upload: From {SourceFile} to {TargetFile}", sourceFilePath, targetFilePath);
            // A missing source is logged at Information level before it throws, so the failure is
            // visible in the log too.
            if (!_fileSystem.File.Exists(sourceFilePath))
            {
                _logger.Event(LogEventLevel.Information, "Source file missing {SourceFile}", sourceFilePath);
                throw new InvalidOperationException("File does not exist: " + sourceFilePath);
            }

            if (string.IsNullOrWhiteSpace(targetFilePath))
            {
                throw new InvalidOperationException("Target path is not specified");
            }

            var targetDirectory = _fileSystem.Path.GetDirectoryName(targetFilePath);
            // A bare file name has no directory part, so nothing is created and the copy lands
            // relative to the current directory.
            if (!string.IsNullOrWhiteSpace(targetDirectory) && !_fileSystem.Directory.Exists(targetDirectory))
            {
                _fileSystem.Directory.CreateDirectory(targetDirectory);
            }

            // The third argument overwrites an existing target instead of throwing.
            _fileSystem.File.Copy(sourceFilePath, targetFilePath, true);
            return Task.CompletedTask;
        }
    }
}
