/*
 * Declares a WCF service contract with one asynchronous operation that returns the platform's
 * users for an organization, using a client id, tenant id and secret for server-to-server access.
 */
using System.ServiceModel;
using Telrirex.Services.Shared.Attributes;
using Telrirex.Services.Shared.Faults;
using GartaDex;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Telrirex.Services.Shared
{
    #region Contract

    [ServiceContract(Name = "IPlatformService", Namespace = "https://BelroTia/PrinoRio/Services/2018/9")]
    [ServiceTierContractBehavior(typeof(IPlatformService))]
    interface IPlatformService
	{

        #region Synchronize Users

        /// <summary>
        /// Clients call this operation by its wire name SynchronizeUsers, not GetUsersS2SAsync.
        /// Because it returns a Task, WCF sends the reply only after the task completes.
        /// </summary>
        [OperationContract(Name = "SynchronizeUsers")]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        Task<List<PlatformUser>> GetUsersS2SAsync(string clientId, string tenantId, string secret, int organizationId);
        #endregion
    }
    #endregion
}
