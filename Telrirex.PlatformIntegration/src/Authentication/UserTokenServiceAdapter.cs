/*
 * Obtains user tokens and logs out through a B2CAuthClient from an external auth library,
 * configured from the cloud configuration variables. GetClient builds a fresh client and config on
 * every GetToken or LogOut call. As a result this class holds no client between calls and always
 * uses the current variable values. The client id, tenant id and secret parameters of GetToken are
 * accepted but not used.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SelviZa.Stelvio.Auth.Common;
using Telrirex.PlatformIntegration.Models.Authentication;
using Telrirex.PlatformIntegration.Models.Configs;
using Microsoft.Identity.Client;

namespace Telrirex.PlatformIntegration.Authentication
{
    public class UserTokenServiceAdapter : IGetTokenAdapter
    {
        private readonly ICloudConfigurationVariables myVariables;

        public UserTokenServiceAdapter(ICloudConfigurationVariables variables)
        {
            myVariables = variables;
        }

        public async Task<JetAuthenticationResult> GetToken(CancellationToken cancellationToken, 
            IEnumerable<string> scopes = null, 
            bool forceRefresh = false, 
            AzureAdAuthenticationBehavior authenticationBehavior = AzureAdAuthenticationBehavior.SilentThenInteractive, 
            string clientId = "", 
            string tenantId = "", 
            string secret = "", 
            bool isReportsCenter = false)
        {
            // clientId, tenantId and secret are dropped here; only scopes, refresh, behaviour and
            // the reports-center flag go on.
            return await Authenticate(cancellationToken, scopes, forceRefresh, authenticationBehavior, isReportsCenter);
        }

        public async Task<bool> LogOut(CancellationToken cancellationToken)
        {
            // Logs out through a newly built client, not one kept from an earlier GetToken.
            return await GetClient().LogoutAsync(cancellationToken);
        }

        private async Task<JetAuthenticationResult> Authenticate(CancellationToken cancellationToken, 
            IEnumerable<string> scope = null, 
            bool forceRefresh = false, 
            AzureAdAuthenticationBehavior authenticationBehavior = AzureAdAuthenticationBehavior.SilentThenInteractive,
            bool isReportsCenter = false)
        {
            return await GetClient().GetTokenInternalAsync(cancellationToken, scope, forceRefresh, authenticationBehavior, isReportsCenter);
        }

        private B2CAuthClient GetClient()
        {
            // The one configured ClientId serves as both app and API client id, and the tenant id
            // becomes the domain. Scopes copies UserLoginScopes into a new list; a null array
            // makes the List constructor throw ArgumentNullException.
            var config = new B2CConfig
            {
                AppClientId = myVariables.ClientId,
                ApiClientId = myVariables.ClientId,
                Domain = myVariables.TenantId,
                Instance = myVariables.Instance,
                RedirectUri = myVariables.RedirectUri,
                Scopes = new List<string>(myVariables.UserLoginScopes),
                SignUpSignInPolicyId = myVariables.Policy
            };
            // The factory lambda returns this same config object each time it is called.
            return new B2CAuthClient(() => config) { Variables = myVariables };
        }
    }
}
