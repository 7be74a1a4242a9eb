/*
 * Builds account service clients in two modes. One uses the injected user-token configuration; the
 * other is service-to-service, and its bearer token is a JWT issued by this identity server. Each
 * call creates a fresh provider and client, so nothing is cached between calls.
 */
using System;
using System.Threading.Tasks;
using BelviDor.Accounts.Client;
using Telrirex.IdentityServer.Options;
using Telrirex.IdentityServer.ServiceClientProviderConfiguration;
using Telrirex.Services.Client.ServiceClientProviders;
using Microsoft.Extensions.Options;

namespace Telrirex.IdentityServer.Services
{
    internal class JetAccountServiceClientProvider : IJetAccountServiceClientProvider
    {
        private readonly IServiceClientProviderConfiguration myConfig;
        private readonly IJetServiceClientJwtIssuer myTokenIssuer;
        private readonly IUserTokenServiceClientProviderConfiguration myUserTokenProviderConfiguration;

        public JetAccountServiceClientProvider(IOptions<JetServiceClientProviderOptions> options, IJetServiceClientJwtIssuer tokenIssuer, IUserTokenServiceClientProviderConfiguration userTokenConfiguration)
        {
            // Both a null options object and a null Value throw ArgumentNullException.
            myConfig = options?.Value ?? throw new ArgumentNullException(nameof(options));
            myTokenIssuer = tokenIssuer ?? throw new ArgumentNullException(nameof(tokenIssuer));
            myUserTokenProviderConfiguration = userTokenConfiguration ?? throw new ArgumentNullException(nameof(userTokenConfiguration));
        }

        public Task<AccountServiceClient> GetAccountServiceClientAsync()
        {
            var serviceClient = new IdSrvServiceClientProvider(myUserTokenProviderConfiguration);
            // The work is synchronous and is simply wrapped in a completed task.
            return Task.FromResult(serviceClient.GetAccountServiceClient());
        }

        public async Task<AccountServiceClient> GetServiceToServiceAccountServiceClientAsync()
        {
            // Only host and port are copied from the options; SessionId is left at its default
            // value.
            IBearerTokenServiceClientProviderConfiguration config = new JetServiceClientProviderOptions
            {
                GetAccessToken = () => myTokenIssuer.IssueServiceToServiceJwtAsync().Result,
                Host = myConfig.Host,
                Port = myConfig.Port
            };
            var serviceClient = new IdSrvServiceClientProvider(config);
            return serviceClient.GetAccountServiceClient();
        }
    }
}
