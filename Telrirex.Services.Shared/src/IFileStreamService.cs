/*
 * Declares a WCF service contract with a single operation that streams the Jet installer's binary
 * contents to the client. A failed download reaches the client as an InstallerDownloadFailedFault.
 */
using System.ServiceModel;
using Telrirex.Services.Shared.Attributes;
using Telrirex.Services.Shared.Faults;
using System.IO;

namespace Telrirex.Services.Shared
{
    #region Contract

    /// <summary>
    /// Clients must use this exact contract name and namespace to bind to the service.
    /// </summary>
    [ServiceContract(Name = "IFileStreamService", Namespace = "https://BelroTia/PrinoRio/Services/2018/9")]
    [ServiceTierContractBehavior(typeof(IFileStreamService))]
    interface IFileStreamService
	{
        #region Jet Excel Download Methods

        /// <summary>
        /// Creates a downloadable stream that is the actual binary contents of Jet Enterprise.
        /// </summary>
        [OperationContract(Name = "DownloadJetInstaller")]
        [FaultContract(typeof(InstallerDownloadFailedFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        Stream DownloadJetInstaller();
        #endregion
    }
    #endregion
}
