using System.ServiceModel;
using GartaDex.Identity;
using Telrirex.Services.AccessManagement;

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
    }
}
