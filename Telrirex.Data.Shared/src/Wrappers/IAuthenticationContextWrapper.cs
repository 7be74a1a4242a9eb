/*
 * Declares the token operations an authentication context offers. A token can be acquired for a
 * client id and tenant, by authorization code, by user name and password, or by a stored user
 * account id, and each of these returns an IAuthenticationResultWrapper. Signing out and checking
 * sign-in are keyed by client id, tenant and Microsoft 365 user account id.
 */
namespace Telrirex.Data.Shared.Wrappers
{
  public interface IAuthenticationContextWrapper
  {
    IAuthenticationResultWrapper GetAccessToken( string clientId,
      string tenant, string microsoft365UserAccountId = "",
      bool interactiveLogin = true, bool isFandSCConnection = false,
      bool throwException = false, string[] externalScope = null);

    IAuthenticationResultWrapper GetAccessTokenByCode(
      string authorizationCode, string redirectUri, string clientId,
      string clientSecret, string tenant, string[] externalScope = null );

    IAuthenticationResultWrapper GetUserNamePasswordToken(
      string clientId, string tenant, string userName, string password,
      string microsoft365UserAccountId, bool throwException = false );

    IAuthenticationResultWrapper GetAccessTokenByUserAccountId(
      string userAccountId, string clientId, string clientSecret,
      string tenant, string redirectUri, string[] externalScope = null );

    void SignOut( string clientId, string tenant,
      string microsoft365UserAccountId, bool isFandSCConnection = false );

    bool IsLoggedIn( string clientId, string tenant,
      string microsoft365UserAccountId, bool isFandSCConnection = false );
  }
}
