using Telrirex.Data.Shared.Ado;
using GartaDex;
using Telrirex.Data.Shared.Wrappers;

namespace Telrirex.Data.Shared.Nav
{
  public interface IOffice365AuthenticationProvider
  {
    /// <summary>
    /// Holds the result of the latest sign-in through a wrapper.
    /// </summary>
    IAuthenticationResultWrapper AuthenticationResult { get; }

    string CurrentClientApplicationId { get; }

    void SignIn( string[] scopes = null );

    /// <summary>
    /// SignOut takes the account id, so one account can be signed out separately from others.
    /// </summary>
    void SignOut( string microsoft365UserAccountId, bool isFandSCConnection = false );

    // obtains an access token for the connection, that can be used by other class methods rather than anyone subclassing this directly
    string GetAccessToken();
  }
}
