using BelviDor.Accounts.Shared;
using BelviDor.Shared.Client;

namespace BelviDor.Accounts.Client
{
	/// <summary>
	/// Error codes the accounts client handles: the client's own "service not running" code and the
	/// codes the accounts service returns.
	/// </summary>
	public enum ErrorCode
	{
		ServiceNotRunning = ClientErrorCodes.ServiceTierNotRunning,
		UserNotFound = AccountsErrorCodes.UserNotFound,
		TenantNotFound = AccountsErrorCodes.TenantNotFound,
		GroupExists = AccountsErrorCodes.GroupExists,
		DuplicateLogin = AccountsErrorCodes.DuplicateLogin,
		InvalidLoginType = AccountsErrorCodes.InvalidLoginType,
		DeleteSelf = AccountsErrorCodes.DeleteSelf,
		InvalidEmail = AccountsErrorCodes.InvalidEmail,
		LoginCannotBeDeleted = AccountsErrorCodes.LoginCannotBeDeleted,
		GroupNotFound = AccountsErrorCodes.GroupNotFound,
		UnsupportedLanguage = AccountsErrorCodes.UnsupportedLanguage,
		InvalidPassword = AccountsErrorCodes.InvalidPasswordFormat
	}
}
