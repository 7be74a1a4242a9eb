using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IdentityModel.Policy;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;

namespace Telrirex.Services.AccessManagement
{
    /// <summary>
    /// Represents the <see cref="ServiceAuthorizationManager"/> to use for services.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class JetAuthorizationManager : ServiceAuthorizationManager
    {
        /// <summary>
        /// The method that will be used by WCF when it needs to determine whether or not the associated <paramref name="operationContext"/> will be allowed.
        /// </summary>
        /// <param name="operationContext">The <see cref="OperationContext"/> to authorize for the current service call.</param>
        /// <returns>True if the operation is allowed, otherwise false.</returns>
        protected override bool CheckAccessCore(OperationContext operationContext)
        {
            // Metadata and anonymous requests return before the principal lookup, because those
            // calls may have no "Principal" entry in the authorization context.
            if(this.IsMetadataRequest(operationContext) || this.AllowAnonymous(operationContext))
            {
                return true;
            }

            // This key is filled by JetPrincipalAuthorizationPolicy.SetupIdentity. Only
            // authentication is checked here; claims and roles are not consulted.
            var principal = operationContext.ServiceSecurityContext.AuthorizationContext.Properties["Principal"] as ClaimsPrincipal;
            return principal.Identity.IsAuthenticated;
        }

        /// <summary>
        /// Gets the authorization policies that will be used on this service authorization check.
        /// </summary>
        /// <param name="operationContext">The <see cref="OperationContext"/> to use to retrieve the authorization policies.</param>
        /// <returns>The <see cref="ReadOnlyCollection{T}"/> of <see cref="IAuthorizationPolicy"/> that needs to be processed to determine whether or not the current authentication is acceptable.</returns>
        protected override ReadOnlyCollection<IAuthorizationPolicy> GetAuthorizationPolicies(OperationContext operationContext)
        {
            // The base policies come first and the Jet policy is appended last, so every policy
            // WCF already configured still runs.
            var policies = new List<IAuthorizationPolicy>(base.GetAuthorizationPolicies(operationContext))
            {
                new JetPrincipalAuthorizationPolicy()
            };

            return policies.AsReadOnly();
        }

        /// <summary>
        /// Determines if the service operation being requested has been annotated as allowing anonymous access.
        /// </summary>
        /// <param name="operationContext">The <see cref="OperationContext"/> to derive the service method from to check for anonymous access.</param>
        /// <returns>True if we can allow anonymous access to this service operation, otherwise false.</returns>
        private bool AllowAnonymous(OperationContext operationContext)
        {
            var action = operationContext.IncomingMessageHeaders.Action;
            if (string.IsNullOrWhiteSpace(action))
            {
                return false;
            }

            try
            {
                // Any failure to resolve the method falls to the catch and denies anonymous
                // access. That includes no operation matching the action, an overloaded method
                // name, or a missing method.
                var dispatchOperation = operationContext.EndpointDispatcher.DispatchRuntime.Operations.FirstOrDefault(o => o.Action == action);
                // Only the exact attribute type counts, so subclasses do not. The attribute must
                // be on the service type's method, not on the contract interface.
                return operationContext.Host.Description.ServiceType.GetMethod(dispatchOperation.Name).GetCustomAttributes(true).Any(a => a.GetType() == typeof(AllowAnonymousAttribute));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Determines if the incoming request is a metadata call.
        /// </summary>
        /// <param name="operationContext">The <see cref="OperationContext"/> to check for the metadata call.</param>
        /// <returns>True if the request is a call for metadata, otherwise false.</returns>
        private bool IsMetadataRequest(OperationContext operationContext)
        {
            // This matches only a WS-MetadataExchange Get on the standard mex contract, so clients
            // can fetch metadata without an access token.
            return operationContext.EndpointDispatcher.ContractName == @"IMetadataExchange" &&
                operationContext.EndpointDispatcher.ContractNamespace == @"http://schemas.microsoft.com/2006/04/mex" &&
                operationContext.IncomingMessageHeaders.Action == @"http://schemas.xmlsoap.org/ws/2004/09/transfer/Get";
        }
    }
}
