using System;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Headers;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Telrirex.Services.Client;
using Microsoft.IdentityModel.Tokens;

namespace Telrirex.Services.Client.MessageHeaderProviders
{
	/// <summary>
	/// A message header provider that holds tokens.
	/// </summary>
	internal abstract class TokenMessageHeaderProvider : IMessageHeaderProvider
	{
		/// <summary>
		/// Refreshes the access token.
		/// </summary>
		/// <returns>The refreshed token</returns>
		protected abstract string RefreshToken();

		/// <summary>
		/// Cached between calls so a token is only requested again when none is held or the current
		/// one has expired.
		/// </summary>
		private JwtSecurityToken Token { get; set; }

		/// <summary>
		/// Gets the access token.
		/// </summary>
		protected string AccessToken
		{
			get
			{
				// ValidTo is in UTC, so it is compared with UtcNow. A token without an expiry
				// claim reports DateTime.MinValue and is therefore refreshed on every access.
				if (this.Token == null || this.Token.ValidTo < DateTime.UtcNow)
				{
					var refreshToken = this.RefreshToken();
					// The raw string is parsed as a JWT. A null or malformed value from
					// RefreshToken makes this constructor throw, and Token keeps its previous
					// value.
					this.Token = new JwtSecurityToken(refreshToken);
				}

				return this.Token?.RawData;
			}
		}

		/// <summary>
		/// Gets the <see cref="MessageHeader"/>
		/// </summary>
		/// <returns>The Message Header</returns>
		public MessageHeader GetMessageHeader()
		{
			var messageHeader = new MessageHeader<string>(this.AccessToken);
			// The header name and namespace must match what the service reads, or the token is not
			// found on the server.
			return messageHeader.GetUntypedHeader("AccessToken", "http://www.belrotia.com/Jet.Configuration.Shared");
		}

		/// <summary>
		/// Gets the <see cref="AuthenticationHeaderValue"/> header value.
		/// </summary>
		/// <returns>The authentication header value</returns>
		public AuthenticationHeaderValue GetAuthenticationHeader()
		{
			// Same token as the SOAP header, sent as a bearer token for HTTP-based calls.
			return new AuthenticationHeaderValue("Bearer", this.AccessToken);
		}
	}
}
