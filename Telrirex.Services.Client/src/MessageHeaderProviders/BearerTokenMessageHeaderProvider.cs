using Telrirex.Services.Client.ServiceClientProviders;
using System;

namespace Telrirex.Services.Client.MessageHeaderProviders
{
    /// <summary>
    /// A provider for message headers containing a bearer (e.g. client credentials) auth token.
    /// </summary>
    internal class BearerTokenMessageHeaderProvider : TokenMessageHeaderProvider
    {
        private readonly IBearerTokenServiceClientProviderConfiguration myConfiguration;

        /// <summary>
        /// Constructs a message provider with the given configuration.
        /// </summary>
        /// <param name="configuration">The message provider configuration.</param>
        public BearerTokenMessageHeaderProvider(IBearerTokenServiceClientProviderConfiguration configuration)
        {
            myConfiguration = configuration ?? throw new ArgumentNullException("configuration");
        }

        /// <summary>
        /// Each refresh invokes the configured delegate. A null delegate throws here rather than at
        /// construction.
        /// </summary>
        protected override string RefreshToken()
        {
            return myConfiguration.GetAccessToken.Invoke();
        }
    }
}
