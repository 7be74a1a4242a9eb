using System.ServiceModel;
using GartaDex.Identity;
using Telrirex.Services.AccessManagement;
using Telrirex.Services.Shared.CustomContexts;

namespace Telrirex.Services
{
    /// <summary>
    /// Base of the SOAP services: the caller as the authentication manager resolved it.
    /// </summary>
    internal abstract class JetServiceBase
    {
        /// <summary>
        /// A call that was not authenticated runs as the anonymous principal.
        /// </summary>
        protected JetPrincipal GetClaimsPrincipal()
        {
            object principal = null;
            OperationContext.Current?.IncomingMessageProperties.TryGetValue(JetPrincipalAuthorizationPolicy.JetPrincipalName, out principal);
            return principal as JetPrincipal ?? JetPrincipal.Anonymous;
        }

        /// <summary>
        /// The machine name the client sends in its message headers.
        /// </summary>
        protected string GetClientMachineName()
        {
            return SoapDispatchContext.Current.ClientMachineName;
        }
    }
}
