/*
 * Wraps a non-null MSAL AuthenticationResult behind IAuthenticationResultWrapper, each property
 * reading straight from the wrapped result.
 */
using Microsoft.Identity.Client;
using System;

namespace Telrirex.Data.Shared.Wrappers
{
	public class AuthenticationResultWrapper : IAuthenticationResultWrapper
	{
		public AuthenticationResultWrapper(AuthenticationResult result)
		{
			Result = result ?? throw new ArgumentNullException("result");
		}

		public AuthenticationResult Result { get; }
		public string AccessTokenType { get { return Result.TokenType; } }
		public string AccessToken { get { return Result.AccessToken; } }
		public DateTimeOffset ExpiresOn { get { return Result.ExpiresOn; } }
		public string TenantId { get { return Result.TenantId; } }
		public string IdToken { get { return Result.IdToken; } }
		public IAccount Account { get { return Result.Account; } }

		/// <summary>
		/// MSAL builds the header value from the token type and access token, such as "Bearer"
		/// followed by the token.
		/// </summary>
		public string CreateAuthorizationHeader()
		{
			return Result.CreateAuthorizationHeader();
		}
	}
}
