/*
 * Declares a disposable object that exposes the name of a working file.
 */
using System;

namespace SelviZa.Stelvio.Core.IO
{
    public interface IReplaceFileWithBackup : IDisposable
    {
        string GetWorkingFileName();
    }
}
