using System.ServiceModel;
using System.ServiceModel.Channels;

using Telrirex.Services.Client.MessageHeaderProviders;
using Telrirex.Services.Shared;

namespace Telrirex.Services.Client.Clients
{
    /// <summary>
    /// Client class for IMsalCacheService
    /// </summary>
    internal class MsalCacheServiceClient : ServiceClientBase<IMsalCacheService>,IMsalCacheService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MsalCacheServiceClient"/> class.
        /// </summary>
        /// <param name="headerProviders">The header providers.</param>
        /// <param name="binding">The WCF binding</param>
        /// <param name="remoteAddress">The remote address</param>
        public MsalCacheServiceClient(IMessageHeaderProvider[] headerProviders, Binding binding,
            EndpointAddress remoteAddress) : base(headerProviders, binding, remoteAddress)
        {
        }

        /// <summary>
        /// gets the msal cache.
        /// </summary>
        /// <returns>Msal Cache</returns>
        public byte[] GetMsalCache()
        {
            // The cache is stored by the service as an opaque byte array and returned as is.
            return Invoke(() => Channel.GetMsalCache());
        }

        /// <summary>
        /// sets the msal cache.
        /// </summary>
        /// <param name="cache">The msal cache.</param>
        public void SetMsalCache(byte[] cache)
        {
            // The byte array is passed through unchanged; no null or size check is made on the
            // client.
            Invoke(() => Channel.SetMsalCache(cache));
        }
    }
}
