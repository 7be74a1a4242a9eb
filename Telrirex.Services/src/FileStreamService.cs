/*
 * Serves the installer download through a single-instance WCF service that allows anonymous
 * callers. Inside a tracing scope, it opens a database context, takes the first CustomInstallers
 * row and returns its installer bytes as a stream. When no row exists it raises an
 * InstallerDownloadFailedFault instead.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using Telrirex.Services.AccessManagement;
using Telrirex.Services.Client;
using Telrirex.Services.Shared;
using BelviDor.Database.Entities;

namespace Telrirex.Services
{
    [ServiceErrorHandler]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, Name = "FileStreamService", Namespace = "http://BelroTia/PrinoRio/Services/2018/9")]
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class FileStreamService : IFileStreamService
    {
        private const string ClassName = nameof(FileStreamService);
        #region Implementation of IFileStreamService

        [AllowAnonymous]
        public Stream DownloadJetInstaller()
        {
            using (new TraceActivity("DownloadJetInstaller", ClassName ,"DownloadJetInstaller"))
            {
                using (var context = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    // FirstOrDefault applies no ordering, so only the presence of some row is
                    // checked here.
                    var item = context.CustomInstallers.FirstOrDefault();
                    if (item == null)
                    {
                        throw new FaultException<InstallerDownloadFailedFault>(new InstallerDownloadFailedFault());
                    }

                    // MemoryStream wraps the already-loaded byte array, so the returned stream
                    // remains readable after the context is disposed.
                    return new MemoryStream(item.Installer);
                }
            }
        }

        #endregion
    }
}
