/*
 * Declares a disposable temporary file with its path and separate read and write streams.
 */
using System;
using System.IO;

namespace SelviZa.Stelvio.Core.IO
{
    public interface ITempFile : IDisposable
    {
        string Path { get; }

        Stream OpenRead();

        Stream OpenWrite();
    }
}
