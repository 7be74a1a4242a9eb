using System.ServiceModel;
using Telrirex.Services.Shared.Attributes;
using Telrirex.Services.Shared.Models;

namespace Telrirex.Services.Shared
{
    /// <summary>
    /// Manages the multi-factor app registration of the current caller. No operation takes a user
    /// identifier, so the target comes from the call context. ResetAppRegistration returns the new
    /// details. Delete returns nothing. Each operation declares the same five fault types.
    /// </summary>
    [ServiceTierContractBehavior( typeof(IAppRegistrationService) )]
    [ServiceContract( Namespace = ServiceConstants.ServiceNamespaces.PrinoRio.V1, Name = ServiceConstants.AppRegistrationService.Contract )]
    internal interface IAppRegistrationService
    {
        /// <exception cref="FaultException{UnauthorizedUserFault}">The caller is not authorized to complete the requested operation.</exception>
        /// <exception cref="FaultException{JetUnexpectedFault}">Jet is unable to complete the request at this time.</exception>
        /// <exception cref="FaultException{IncompatibleClientForServiceFault}">The client version does not support this server.</exception>
        /// <exception cref="ExpiredLoginFault">Login session expired.</exception>
        /// <exception cref="InadequatePrivilegesFault">The user is not authorized to perform this task.</exception>
        [OperationContract( Name = ServiceConstants.AppRegistrationService.Operations.UpdateAppRegistration )]
        [FaultContract( typeof(UnauthorizedUserFault) )]
        [FaultContract( typeof(JetUnexpectedFault) )]
        [FaultContract( typeof(IncompatibleClientForServiceFault) )]
        [FaultContract( typeof(ExpiredLoginFault) )]
        [FaultContract( typeof(InadequatePrivilegesFault) )]
        void UpdateAppRegistration( MultiFactorAuthDetails appRegistration );

        /// <exception cref="FaultException{UnauthorizedUserFault}">The caller is not authorized to complete the requested operation.</exception>
        /// <exception cref="FaultException{JetUnexpectedFault}">Jet is unable to complete the request at this time.</exception>
        /// <exception cref="FaultException{IncompatibleClientForServiceFault}">The client version does not support this server.</exception>
        /// <exception cref="ExpiredLoginFault">Login session expired.</exception>
        /// <exception cref="InadequatePrivilegesFault">The user is not authorized to perform this task.</exception>
        [OperationContract( Name = ServiceConstants.AppRegistrationService.Operations.DeleteAppRegistration )]
        [FaultContract( typeof(UnauthorizedUserFault) )]
        [FaultContract( typeof(JetUnexpectedFault) )]
        [FaultContract( typeof(IncompatibleClientForServiceFault) )]
        [FaultContract( typeof(ExpiredLoginFault) )]
        [FaultContract( typeof(InadequatePrivilegesFault) )]
        void DeleteAppRegistration();

        /// <exception cref="FaultException{UnauthorizedUserFault}">The caller is not authorized to complete the requested operation.</exception>
        /// <exception cref="FaultException{JetUnexpectedFault}">Jet is unable to complete the request at this time.</exception>
        /// <exception cref="FaultException{IncompatibleClientForServiceFault}">The client version does not support this server.</exception>
        /// <exception cref="ExpiredLoginFault">Login session expired.</exception>
        /// <exception cref="InadequatePrivilegesFault">The user is not authorized to perform this task.</exception>
        [OperationContract( Name = ServiceConstants.AppRegistrationService.Operations.ResetAppRegistration )]
        [FaultContract( typeof(UnauthorizedUserFault) )]
        [FaultContract( typeof(JetUnexpectedFault) )]
        [FaultContract( typeof(IncompatibleClientForServiceFault) )]
        [FaultContract( typeof(ExpiredLoginFault) )]
        [FaultContract( typeof(InadequatePrivilegesFault) )]
        MultiFactorAuthDetails ResetAppRegistration();
    }
}
