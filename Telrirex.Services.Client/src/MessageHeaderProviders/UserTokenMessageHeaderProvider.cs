using IdentityModel.Client;

using Telrirex.Services.Client.ServiceClientProviders;

namespace Telrirex.Services.Client.MessageHeaderProviders
{
	/// <summary>
	/// A header provider for User based access tokens
	/// </summary>
	internal class UserTokenMessageHeaderProvider : TokenMessageHeaderProvider
	{
        private IUserTokenServiceClientProviderConfiguration ConfigurationProvider { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="UserTokenMessageHeaderProvider"/> class
		/// </summary>
		/// <param name="configuration">The application-centric configuration.</param>
		public UserTokenMessageHeaderProvider(IUserTokenServiceClientProviderConfiguration configuration)
		{
			// Stored without a null check; a null configuration only fails later, when a token is
			// first refreshed.
			this.ConfigurationProvider = configuration;
		}

		/// <summary>
		/// Refreshes the access token.
		/// </summary>
		/// <returns>The refreshed token</returns>
		protected override string RefreshToken()
		{
			// This call is synchronous, unlike the impersonation provider's refresh.
			var response = IdentityServerClient.RefreshToken(this.ConfigurationProvider);
			if (response.IsError)
			{
				// An error response yields null, which the base class then hands to the
				// JwtSecurityToken constructor.
				return null;
			}

			return response.AccessToken;
		}
	}
}
