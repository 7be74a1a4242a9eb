using System;
using System.Net.Http.Headers;
using System.Security;
using System.ServiceModel.Channels;
using Telrirex.Services.Client.ServiceClientProviders;

namespace Telrirex.Services.Client.MessageHeaderProviders
{
    /// <summary>
    /// A header provider for impersonation tokens
    /// </summary>
    internal class ImpersonationTokenMessageHeaderProvider : TokenMessageHeaderProvider
    {
        private readonly IClientCredentialsConfiguration myConfiguration;
        private readonly IIdentityServerClient myIdsClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImpersonationTokenMessageHeaderProvider"/> class
        /// </summary>
        /// <param name="configuration">The app centric configuration</param>
        public ImpersonationTokenMessageHeaderProvider(IClientCredentialsConfiguration configuration)
        {
            // The UUID names the identity to impersonate, so a missing one is rejected here rather
            // than on the first token refresh.
            this.myConfiguration = configuration ?? throw new ArgumentNullException(nameof(configuration));

            if (string.IsNullOrEmpty(configuration.Uuid))
            {
                throw new ArgumentNullException(nameof(configuration.Uuid));
            }
            // One identity server client per provider, built from the same configuration that
            // supplies the UUID.
            this.myIdsClient = IdentityServerClient.Create(configuration);

        }

        /// <summary>
        /// Refreshes the access token
        /// </summary>
        /// <returns>The refreshed token</returns>
        protected override string RefreshToken()
        {
            // Blocks until the async token request finishes; a failed request surfaces as an
            // AggregateException from Result rather than as the inner exception.
            return this.myIdsClient.GetImpersonationToken(this.myConfiguration.Uuid).Result;
        }
    }
}
