using System;
using System.Security.Principal;
using BelviDor.Shared.Client;
using Telrirex.Services.Client.Clients;
using Telrirex.Services.Client.MessageHeaderProviders;
using Telrirex.Services.Shared;

namespace Telrirex.Services.Client.ServiceClientProviders
{
    /// <summary>
    /// Provide connections to Jet services via Windows Authentication
    /// </summary>
    internal class WindowsAuthServiceClientProvider : ServiceClientProviderBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsAuthServiceClientProvider" /> class
        /// </summary>
        public WindowsAuthServiceClientProvider(IServiceClientProviderConfiguration configuration)
          : base(configuration)
        {
            // Windows sign-in sends only the session identifier. Identity comes from the
            // transport, not from a token header.
            HeaderProviders = new IMessageHeaderProvider[]
            {
                new GenericMessageHeaderProvider<Guid>("sessionIdentifier", configuration.SessionId),
            };
        }
        
        protected override IMessageHeaderProvider[] HeaderProviders { get; }

        protected override System.ServiceModel.Channels.Binding GetSoapBinding(bool stream)
        {
            // true selects the Windows-credential variant of the HTTPS binding.
            return JetServiceBindings.CreateBasicHttpsBinding(true, stream);
        }
        protected override IHttpClient GetHttpClient(string baseUri)
        {
            // No auth header callback is passed here, unlike the token providers.
            return new BelviDorHttpClient(baseUri, new BelviDor.Shared.Client.JsonSerializer());
        }

        /// <summary>
        /// Sets the credentials for client authentication
        /// </summary>
        /// <typeparam name="T">The client type</typeparam>
        /// <param name="client">The client</param>
        protected override void ApplyCredentials<T>(ServiceClientBase<T> client)
        {
            // Impersonation level lets the service act as the calling Windows user on its own
            // machine.
            client.ClientCredentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Impersonation;
        }

        protected override string RelativeUrl
        {
            // This selects the Windows sign-in endpoints rather than the token ones under "v1.0/".
            get { return "windows/v1.0/"; }
        }
    }
}
