using Microsoft.Identity.Client;
using System;

namespace Telrirex.Data.Shared.Wrappers
{
	/// <summary>
	/// The sign-in result that the authentication context hands back; AuthenticationResultWrapper
	/// reads every member from an MSAL result.
	/// </summary>
	public interface IAuthenticationResultWrapper
	{
		AuthenticationResult Result { get; }
		string AccessTokenType { get; }
		string AccessToken { get; }
		DateTimeOffset ExpiresOn { get; }
		string TenantId { get; }
		string IdToken { get; }
		IAccount Account { get; }

		string CreateAuthorizationHeader();
	}
}
