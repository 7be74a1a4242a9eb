/*
 * Declares a cancellable async upload from a source file path to a target file path.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SelviZa.Stelvio.Core.IO
{
    public interface IFileTransferUtility
    {
        Task UploadAsync(string sourceFilePath, string targetFilePath, CancellationToken cancellationToken);
    }
}
