/*
 * A settings object that also serves as a bearer-token service client configuration: the service's
 * host, port and session id, plus a delegate that produces an access token on demand.
 */
using System;
using Telrirex.Services.Client.ServiceClientProviders;

namespace Telrirex.IdentityServer.Options
{
    public class JetServiceClientProviderOptions : IBearerTokenServiceClientProviderConfiguration, IServiceClientProviderConfiguration
    {
        /// <inheritdoc />
        public string Host { get; set; }

        /// <inheritdoc />
        public int Port { get; set;}

        /// <inheritdoc />
        public Guid SessionId { get; set; }

        /// <inheritdoc />
        public Func<string> GetAccessToken { get; set; }
    }
}
