/*
 * A service client provider that plugs in the BelviDor HTTP client, so the clients it builds send
 * requests through it with a token header and a JSON serializer. It can be built from either a
 * user-token or a bearer-token configuration, each passed unchanged to the base class.
 */
using BelviDor.Shared.Client;
using Telrirex.Services.Client.ServiceClientProviders;

namespace Telrirex.IdentityServer.ServiceClientProviderConfiguration
{
    internal class IdSrvServiceClientProvider : OAuthServiceClientProvider
    {
        public IdSrvServiceClientProvider(IUserTokenServiceClientProviderConfiguration configuration) : base(configuration)
        {
        }

        public IdSrvServiceClientProvider(IBearerTokenServiceClientProviderConfiguration configuration) : base(configuration)
        {
        }

        protected override IHttpClient GetHttpClient(string baseUri)
        {
            return new IdSrvBelviDorHttpClient(baseUri, TokenMessageHeader.GetAuthenticationHeader, new BelviDor.Shared.Client.JsonSerializer());
        }
    }
}
