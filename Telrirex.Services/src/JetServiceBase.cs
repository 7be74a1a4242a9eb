using System;
using System.Globalization;
using System.ServiceModel;
using System.Threading;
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
        /// The principal the authentication manager put on the message, else the thread's (which
        /// the custom principal permission mode sets); a call that was not authenticated runs as
        /// the anonymous principal.
        /// </summary>
        protected JetPrincipal GetClaimsPrincipal()
        {
            object principal = null;
            OperationContext.Current?.IncomingMessageProperties.TryGetValue(JetPrincipalAuthorizationPolicy.JetPrincipalName, out principal);
            return principal as JetPrincipal ?? Thread.CurrentPrincipal as JetPrincipal ?? JetPrincipal.Anonymous;
        }

        /// <summary>
        /// The machine name the client sends in its message headers.
        /// </summary>
        protected string GetClientMachineName()
        {
            return SoapDispatchContext.Current.ClientMachineName;
        }

        /// <summary>
        /// The culture the client sends; the service's own culture when it sends none.
        /// </summary>
        protected CultureInfo GetClientCulture()
        {
            int lcid = SoapDispatchContext.Current.ClientCultureLcid;
            return lcid == 0 ? CultureInfo.CurrentCulture : new CultureInfo(lcid);
        }

        /// <summary>
        /// Minutes the client's clock is off UTC.
        /// </summary>
        protected int GetClientTimezoneOffset()
        {
            return SoapDispatchContext.Current.ClientTimezoneOffset;
        }

        /// <summary>
        /// The client's version; 0.0 when it sends none or one that does not parse.
        /// </summary>
        protected Version GetClientVersion()
        {
            return Version.TryParse(SoapDispatchContext.Current.ClientVersion, out Version version) ? version : new Version(0, 0);
        }
    }
}
