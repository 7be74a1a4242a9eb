/*
 * Builds service clients that authenticate with a token, either bearer or user, instead of Windows
 * credentials. Each public constructor wraps its configuration in the matching token header
 * provider and hands it to the private constructor. The private constructor stores that provider
 * and lists it after a session-identifier header. The same provider object then serves both
 * transports: SOAP messages carry it as a header, and the HTTP client is given its
 * GetAuthenticationHeader method.
 */
using System;
using System.Security.Principal;
using BelviDor.Shared.Client;
using Telrirex.Services.Client.Clients;
using Telrirex.Services.Client.MessageHeaderProviders;
using Telrirex.Services.Shared;
using System.Net.Http.Headers;
using System.ServiceModel.Channels;

namespace Telrirex.Services.Client.ServiceClientProviders
{
    /// <summary>
    /// Provide connections to Jet services via OAuth 2.0
    /// </summary>
    internal class OAuthServiceClientProvider : ServiceClientProviderBase
    {
        /// <summary>
        /// Header info for bearer tokens (just a token).
        /// </summary>
        protected TokenMessageHeaderProvider TokenMessageHeader { get; }

        public OAuthServiceClientProvider(IBearerTokenServiceClientProviderConfiguration configuration)
          : this(configuration, new BearerTokenMessageHeaderProvider(configuration)) { }

        public OAuthServiceClientProvider(IUserTokenServiceClientProviderConfiguration configuration)
          : this(configuration, new UserTokenMessageHeaderProvider(configuration)) { }

        private OAuthServiceClientProvider(IServiceClientProviderConfiguration configuration, TokenMessageHeaderProvider tokenMessageHeaderProvider)
          : base(configuration)
        {
            // This assignment must come before the array is built, because the array holds this
            // same reference and would otherwise get null.
            TokenMessageHeader = tokenMessageHeaderProvider;
            HeaderProviders = new IMessageHeaderProvider[]
            {
                new GenericMessageHeaderProvider<Guid>("sessionIdentifier", configuration.SessionId),
                TokenMessageHeader
            };
        }

        protected override IMessageHeaderProvider[] HeaderProviders { get; }

        protected override Binding GetSoapBinding(bool stream)
        {
            return JetServiceBindings.CreateBasicHttpsBinding(false, stream);
        }

        protected override IHttpClient GetHttpClient(string baseUri)
        {
            // The method group is passed rather than a header value, so the client can fetch the
            // header itself instead of keeping a fixed one.
            return new BelviDorHttpClient(baseUri, TokenMessageHeader.GetAuthenticationHeader, new BelviDor.Shared.Client.JsonSerializer());
        }

        protected override void ApplyCredentials<T>(ServiceClientBase<T> client)
        {
            // Left empty on purpose, because authentication travels in the token header and not in
            // client credentials.
            return;
        }

        protected override string RelativeUrl
        {
            // This has no "windows/" prefix, which the Windows provider adds to its path.
            get { return "v1.0/"; }
        }
    }
}
