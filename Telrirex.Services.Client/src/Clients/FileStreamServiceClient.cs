using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;

using Telrirex.Services.Client.MessageHeaderProviders;
using Telrirex.Services.Shared;

namespace Telrirex.Services.Client.Clients
{
	/// <summary>
	/// Client class for IFileStreamService
	/// </summary>
	internal class FileStreamServiceClient : ServiceClientBase<IFileStreamService>, IFileStreamService
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FileStreamServiceClient"/> class.
		/// </summary>
		/// <param name="headerProviders">The header providers.</param>
		/// <param name="binding">The WCF binding</param>
		/// <param name="remoteAddress">The remote address</param>
		public FileStreamServiceClient(IMessageHeaderProvider[] headerProviders, Binding binding, EndpointAddress remoteAddress)
			: base(headerProviders, binding, remoteAddress)
		{
		}

        /// <summary>
        /// Downloads the jet installer.
        /// </summary>
        /// <returns>Jet installer File Stream</returns>
        public Stream DownloadJetInstaller()
		{
			// The returned stream comes from the service; the caller is responsible for reading
			// and disposing it.
			return this.Invoke(() => this.Channel.DownloadJetInstaller());
		}
	}
}
