using System;
using Telrirex.Services.Client.Clients;
using Telrirex.Services.Client.MessageHeaderProviders;
using Telrirex.Services.Shared;
using BelviDor.Shared.Client;
using System.Net.Http.Headers;
using System.ServiceModel.Channels;

namespace Telrirex.Services.Client.ServiceClientProviders
{
    /// <summary>
    /// Provide connections to Jet services via impersonation, using an Identity Server user token.
    /// </summary>
    internal class ImpersonationJetServiceClientProvider : ServiceClientProviderBase
    {
        /// <summary>
        /// This is kept separately from HeaderProviders so that GetHttpClient can reuse the same
        /// token source for the Authorization header of web clients.
        /// </summary>
        private MessageHeaderProviders.TokenMessageHeaderProvider TokenMessageHeader { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImpersonationJetServiceClientProvider" /> class
        /// </summary>
        public ImpersonationJetServiceClientProvider(IServiceClientProviderConfiguration jetServiceConfiguration, IClientCredentialsConfiguration identityServerConfiguration)
          : this(jetServiceConfiguration, new ImpersonationTokenMessageHeaderProvider(identityServerConfiguration)) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImpersonationJetServiceClientProvider" /> class
        /// </summary>
        private ImpersonationJetServiceClientProvider(IServiceClientProviderConfiguration configuration, MessageHeaderProviders.TokenMessageHeaderProvider tokenMessageHeaderProvider)
          : base(configuration)
        {
            // The same token provider serves both SOAP headers and HTTP auth, so both kinds of
            // client share one token source.
            TokenMessageHeader = tokenMessageHeaderProvider;
            HeaderProviders = new IMessageHeaderProvider[]
            {
                new GenericMessageHeaderProvider<Guid>("sessionIdentifier", configuration.SessionId),
                TokenMessageHeader
            };
        }

        /// <summary>
        /// Gets the header providers for the messages sent to the service
        /// </summary>
        protected override IMessageHeaderProvider[] HeaderProviders { get; }

        /// <summary>
        /// Gets the Soap Binding which is used to create service clients
        /// </summary>
        protected override Binding GetSoapBinding(bool stream)
        {
            // false means the binding does not use Windows credentials, because authentication
            // travels in the token header instead.
            return JetServiceBindings.CreateBasicHttpsBinding(false, stream);
        }

        /// <summary>
        /// Gets a new HttpClient
        /// </summary>
        protected override IHttpClient GetHttpClient(string baseUri)
        {
            return new BelviDorHttpClient(baseUri, TokenMessageHeader.GetAuthenticationHeader, new BelviDor.Shared.Client.JsonSerializer());
        }

        /// <summary>
        /// Sets the credentials for client authentication
        /// </summary>
        /// <typeparam name="T">The client type</typeparam>
        /// <param name="client">The client</param>
        protected override void ApplyCredentials<T>(ServiceClientBase<T> client)
        {
            // Nothing is needed here, since credentials are carried by the message headers rather
            // than by the WCF client credentials.
            return;
        }

        /// <summary>
        /// Gets a string that must be appended to the base endpoint url
        /// </summary>
        protected override string RelativeUrl
        {
            // The token endpoints live under "v1.0/", while Windows sign-in uses "windows/v1.0/".
            get { return "v1.0/"; }
        }
    }
}
