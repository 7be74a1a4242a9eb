using System;
using System.IO.Abstractions;
using System.Security.Cryptography.X509Certificates;

namespace SelviZa.Stelvio.Common.Services.Security
{
    /// <summary>
    /// Loads certificates from the File System
    /// </summary>
    /// <inheritdoc/>
    public class FileSystemCertificateLoader : ICertificateLoader
    {
        private readonly IFileSystem _fileSystem;

        /// <summary>
        /// Creates a new instance of FileSystemCertificateLoader
        /// </summary>
        /// <param name="fileSystem">A file system proxy to load the file</param>
        public FileSystemCertificateLoader(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        /// <summary>
        /// Loads a certificates document from the File System
        /// </summary>
        /// <inheritdoc/>
        /// <param name="fileName">The file name to be loaded</param>
        /// <param name="password">A password for the certificate file</param>
        /// <returns>A new instance of <see cref="X509Certificate2"/></returns>
        /// <exception cref="InvalidOperationException">The file has not been found</exception>
        public X509Certificate2 Load(string fileName, string password)
        {
            // Empty or whitespace names are rejected before any file system call is made.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException("message", nameof(fileName));
            }

            // The existence check runs against the injected file system, so tests can use a mock
            // file system without touching disk.
            if (!_fileSystem.File.Exists(fileName))
            {
                throw new InvalidOperationException("Certificate file does not exist in path " + fileName);
            }

            // The whole file is read into memory before the certificate is built, which keeps all
            // disk access behind the file system abstraction.
            var byteCertificate = _fileSystem.File.ReadAllBytes(fileName);

            // The certificate is built from the bytes and the password; a wrong password or a
            // malformed file makes this constructor throw a cryptographic exception.
            return new X509Certificate2(byteCertificate, password);
        }
    }
}
