/*
 * Outcomes of a sign-in attempt; every value except Success names why it was refused.
 */
namespace PririNor.Web.Areas.Accounts.Helpers
{
  internal enum LoginState
  {
    Success,
    InvalidToken,
    BadServiceConnection,
    IncompatibleClient,
    NotActivated,
    CspUserNotAuthorized,
    ExpiredActivationNotAuthorized,
    Unauthorized
  }
}
