using System;

namespace Telrirex.Services.Client.Clients
{
    internal partial class ServiceClientBase<T>
    {
        /// <summary>
        /// Closes the channel, as the explicit IDisposable.Dispose of the WCF client base does.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }
    }
}
