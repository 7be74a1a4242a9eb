using System;
using System.ServiceModel;
using Telrirex.Services.Shared.Attributes;
using Telrirex.Services.Shared.Models.Activation;

namespace Telrirex.Services.Shared
{
    /// <summary>
    /// Service contract for licence activation. The name and namespace come from ServiceConstants,
    /// so the wire contract only changes when those constants change. Every operation declares
    /// ExpiredLoginFault and JetUnexpectedFault in addition to its own faults. Only faults listed
    /// in FaultContract reach the client as typed faults.
    /// </summary>
    [ServiceTierContractBehavior( typeof(IActivationServiceProxy) )]
    [ServiceContract( Namespace = ServiceConstants.ServiceNamespaces.PrinoRio.V1, Name = ServiceConstants.ActivationServiceProxy.Contract )]
    internal interface IActivationServiceProxy
    {
        /// <summary>
        ///     Returns an ActivateReponse which indicates whether an activation takes place.
        ///     If an activation does take place, the ActivationCreated field will be true
        ///     and the ActivationCode will be populated with the new activation code.
        /// </summary>
        /// <exception cref="NoActivationCodeFault">If the privileged user has no activation code.</exception>
        /// <exception cref="IncompatibleClientForServiceFault">If the client being used is not compatible with the current service</exception>
        [OperationContract( Name = ServiceConstants.ActivationServiceProxy.Operations.Activate )]
        [FaultContract( typeof(NoActivationCodeFault) )]
        [FaultContract( typeof(IncompatibleClientForServiceFault) )]
        [FaultContract( typeof(JetUnexpectedFault) )]
        [FaultContract( typeof(ExpiredLoginFault) )]
        ActivateResponse Activate( Activate activationData );

        /// <summary>
        ///     Returns the licensing info of the organization with the supplied credentials.
        /// </summary>
        /// <exception cref="NoActivationCodeFault">If the given activation code is invalid.</exception>
        /// <exception cref="IncompatibleClientForServiceFault">If the client being used is not compatible with the current service</exception>
        [OperationContract( Name = ServiceConstants.ActivationServiceProxy.Operations.GetLicenseInfo )]
        [FaultContract( typeof(NoActivationCodeFault) )]
        [FaultContract( typeof(IncompatibleClientForServiceFault) )]
        [FaultContract( typeof(JetUnexpectedFault) )]
        [FaultContract( typeof(ExpiredLoginFault) )]
        LicenseInfoResponse GetLicenseInfo( LicenseInfo licenseInfo );

        /// <summary>
        ///     Returns an activation token with the given username and password.
        /// </summary>
        /// <returns>The activation token.</returns>
        /// <exception cref="NoActivationCodeFault">If the user has no activation code.</exception>
        /// <exception cref="UnauthorizedUserFault">If the user is not authorized.</exception>
        /// <exception cref="IncompatibleClientForServiceFault">If the client being used is not compatible with the current service</exception>
        [OperationContract( Name = ServiceConstants.ActivationServiceProxy.Operations.GetActivationToken )]
        [FaultContract( typeof(NoActivationCodeFault) )]
        [FaultContract( typeof(UnauthorizedUserFault) )]
        [FaultContract( typeof(IncompatibleClientForServiceFault) )]
        [FaultContract( typeof(JetUnexpectedFault) )]
        [FaultContract( typeof(ExpiredLoginFault) )]
        ActivationToken GetActivationToken();

        /// <summary>
        ///     Gets the activation code for the current service.
        /// </summary>
        /// <returns>The activation code.</returns>
        /// <exception cref="UnauthorizedUserFault">If the current user is not authorized to perform this action.</exception>
        /// <exception cref="IncompatibleClientForServiceFault">If the client being used is not compatible with the current service</exception>
        [OperationContract( Name = ServiceConstants.ActivationServiceProxy.Operations.GetActivationCode )]
        [FaultContract( typeof(UnauthorizedUserFault) )]
        [FaultContract( typeof(InadequatePrivilegesFault) )]
        [FaultContract( typeof(IncompatibleClientForServiceFault) )]
        [FaultContract( typeof(ExpiredLoginFault) )]
        [FaultContract( typeof(JetUnexpectedFault) )]
        Guid GetActivationCode();

        /// <summary>
        ///     Sets the activation code for the current service.
        /// </summary>
        /// <param name="activationCode">The new activation code to use.</param>
        /// <exception cref="UnauthorizedUserFault">If the current user is not authorized to perform this action.</exception>
        /// <exception cref="IncompatibleClientForServiceFault">If the client being used is not compatible with the current service</exception>
        [OperationContract( Name = ServiceConstants.ActivationServiceProxy.Operations.SetActivationCode )]
        [FaultContract( typeof(UnauthorizedUserFault) )]
        [FaultContract( typeof(InadequatePrivilegesFault) )]
        [FaultContract( typeof(IncompatibleClientForServiceFault) )]
        [FaultContract( typeof(JetUnexpectedFault) )]
        [FaultContract( typeof(ExpiredLoginFault) )]
        void SetActivationCode( Guid activationCode );
    }
}
