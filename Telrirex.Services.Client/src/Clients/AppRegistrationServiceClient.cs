using System.ServiceModel;
using System.ServiceModel.Channels;

using Telrirex.Services.Client.MessageHeaderProviders;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;

namespace Telrirex.Services.Client.Clients
{
	/// <summary>
	/// Client class for the IAppRegistrationService
	/// </summary>
	internal class AppRegistrationServiceClient : ServiceClientBase<IAppRegistrationService>, IAppRegistrationService
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AppRegistrationServiceClient"/> class.
		/// </summary>
		/// <param name="headerProviders">The header providers.</param>
		/// <param name="binding">The WCF binding</param>
		/// <param name="remoteAddress">The remote address</param>
		public AppRegistrationServiceClient(IMessageHeaderProvider[] headerProviders, Binding binding, EndpointAddress remoteAddress)
			: base(headerProviders, binding, remoteAddress)
		{
		}

        /// <summary>
        /// Update app registration
        /// </summary>
        /// <param name="appRegistration">App registration to update</param>
        public void UpdateAppRegistration(MultiFactorAuthDetails appRegistration)
		{
			// Routed through Invoke like every other call, so this client gets the header handling
			// and error mapping of the base class.
			Invoke(() =>
			{
				this.Channel.UpdateAppRegistration(appRegistration);
			});
		}

        /// <summary>
        /// Delete app registration
        /// </summary>
        public void DeleteAppRegistration()
		{
			Invoke(() =>
			{
				this.Channel.DeleteAppRegistration();
			});
		}

        /// <summary>
        /// Resets the app registration token
        /// </summary>
        /// <returns>A new token</returns>
        public MultiFactorAuthDetails ResetAppRegistration()
		{
			return this.Invoke(() =>
			{
				// Returns the new registration details produced by the reset.
				return this.Channel.ResetAppRegistration();
			});
		}
	}
}
