/*
 * Exposes one in-memory string through IFileProvider, so code that reads content through that
 * interface can be given text without using the disk. Every path resolves to a file over the same
 * string, directory listings are empty, and watching returns a token that never signals a change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;

namespace SelviZa.Stelvio.Logging
{
    public class InMemoryFileProvider : IFileProvider
    {
        private readonly string _data;

        public InMemoryFileProvider(string data)
        {
            _data = data ?? throw new ArgumentNullException(nameof(data));
        }

        /// <summary>
        /// The subpath is ignored, and any name returns a new file info over the same data.
        /// </summary>
        public IFileInfo GetFileInfo(string subpath)
        {
            return new InMemoryFileInfo(_data);
        }

        public IDirectoryContents GetDirectoryContents(string subpath)
        {
            return new InMemoryDirectoryContents();
        }

        public IChangeToken Watch(string filter)
        {
            return NullChangeToken.Singleton;
        }

        private sealed class InMemoryDirectoryContents : IDirectoryContents
        {
            public IEnumerator<IFileInfo> GetEnumerator()
            {
                yield break;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            /// Reported as existing even though it lists no entries.
            /// </summary>
            public bool Exists => true;
        }

        private sealed class InMemoryFileInfo : IFileInfo
        {
            private readonly string _data;

            public bool Exists { get; } = true;

            public string Name { get; } = string.Empty;

            /// <summary>
            /// Set when this file info is created, so each GetFileInfo call gets its own time.
            /// </summary>
            public DateTimeOffset LastModified { get; } = DateTimeOffset.UtcNow;

            internal InMemoryFileInfo(string data)
            {
                _data = data;
                // Length is the string's char count, while CreateReadStream yields its UTF-8
                // bytes; the two counts agree only for ASCII text.
                Length = _data.Length;
            }

            public Stream CreateReadStream()
            {
                // Each call returns a new stream positioned at the start, so the content can be
                // read more than once; the caller disposes it.
                var byteArray = System.Text.Encoding.UTF8.GetBytes(_data);
                return new MemoryStream(byteArray);
            }

            public long Length { get; }

            /// <summary>
            /// PhysicalPath stays null and IsDirectory false, since the file has no location on
            /// disk.
            /// </summary>
            public string PhysicalPath { get; }

            public bool IsDirectory { get; }
        }
    }
}
