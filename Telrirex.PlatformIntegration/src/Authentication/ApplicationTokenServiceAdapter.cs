/*
 * Obtains application tokens through the MSAL client-credentials flow and wraps each one in a
 * JetAuthenticationResult. The confidential client is either injected or built on the first
 * GetToken call from the passed client id, tenant id and secret. It is then kept in a field and
 * reused by later calls. Scopes default to the configured product API scopes, and MSAL exceptions
 * propagate to the caller.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Telrirex.PlatformIntegration.Models.Authentication;
using Telrirex.PlatformIntegration.Models.Configs;
using Microsoft.Identity.Client;

namespace Telrirex.PlatformIntegration.Authentication
{
    public class ApplicationTokenServiceAdapter : IGetTokenAdapter
    {
        private readonly ICloudConfigurationVariables myVariables;
        private IConfidentialClientApplication myClient;

        public ApplicationTokenServiceAdapter(ICloudConfigurationVariables variables, IConfidentialClientApplication confidentialClientApplication)
        {
            myVariables = variables;
            myClient = confidentialClientApplication;
        }
        
        public async Task<JetAuthenticationResult> GetToken(CancellationToken cancellationToken, 
            IEnumerable<string> scope = null, 
            bool forceRefresh = false, 
            AzureAdAuthenticationBehavior authenticationBehavior = AzureAdAuthenticationBehavior.SilentThenInteractive, 
            string clientId = "", 
            string tenantId = "", 
            string secret = "",
            bool isReportsCenter = false)
        {
            // When a client was injected, or once one has been built, the clientId, tenantId and
            // secret arguments are ignored.
            myClient = myClient ?? CreateConfidentialClient(clientId, tenantId, secret);

            var authenticationResult = await myClient.AcquireTokenForClient(scope ?? myVariables.ProductApiScopes)
                .WithForceRefresh(forceRefresh)
                .ExecuteAsync(cancellationToken);
            
            // False marks the result as not obtained through the silent flow.
            return new JetAuthenticationResult(false, authenticationResult);
        }

        private IConfidentialClientApplication CreateConfidentialClient(string clientId, string tenantId, string secret)
        {
            return ConfidentialClientApplicationBuilder.Create(clientId)
                .WithTenantId(tenantId)
                .WithClientSecret(secret)
                .Build();
        }
    }
}
