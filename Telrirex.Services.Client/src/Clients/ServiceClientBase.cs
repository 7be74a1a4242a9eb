using Telrirex.Services.Client.MessageHeaderProviders;
using GartaDex;
using GartaDex.Networking;
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Microsoft.IdentityModel.Tokens;

namespace Telrirex.Services.Client.Clients
{
    internal partial class ServiceClientBase<T> : System.ServiceModel.ClientBase<T>
        where T : class
    {
        private IMessageHeaderProvider[] HeaderProviders { get; }

        /// <summary>
        /// The validator is created per client instance with a fixed constructor argument; changing
        /// it changes which certificates this client accepts.
        /// </summary>
        private JetSslCertificateValidator JstCertValidator { get; } = new JetSslCertificateValidator("4337343036333045453346463146373930414430");

        protected ServiceClientBase(IMessageHeaderProvider[] headerProviders, Binding binding,
            EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            HeaderProviders = headerProviders;
#if NETFRAMEWORK
            // Mono's WCF does not take contract behaviors from the contract's attributes; the service host adds them the same way.
            foreach (IContractBehavior contractBehavior in typeof(T).GetCustomAttributes(true).OfType<IContractBehavior>().Where(b => !Endpoint.Contract.Behaviors.Contains(b.GetType())))
            {
                Endpoint.Contract.Behaviors.Add(contractBehavior);
            }
#endif
        }

        /// <summary>
        /// Builds the exception and also records it in ServiceTierInfo, so every error built
        /// through here updates shared state as a side effect.
        /// </summary>
        private BelroTiaException GetErrorBelroTiaException(string message, Exception innerException)
        {
            var result = new BelroTiaException(message, innerException);

#warning Sortof an isolated use for this but it does work.
            ServiceTierInfo.Instance.SetError(result);

            return result;
        }
    }
}
