using Telrirex.Services.Shared.Models;

namespace Telrirex.Services.Client.Clients
{
    /// <summary>
    /// Stands in for the member ReportUploadSource.File that Telrirex.Services.Shared does not have
    /// yet (it holds WebPortal and AddIn). Remove this file once the enum has File: the real member wins.
    /// </summary>
    internal static class PendingSharedMembers
    {
        extension(ReportUploadSource)
        {
            public static ReportUploadSource File => (ReportUploadSource)2;
        }
    }
}
