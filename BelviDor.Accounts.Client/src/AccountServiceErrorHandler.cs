using System;
using BelviDor.Accounts.Client.ErrorInterfaces;
using BelviDor.Shared.Client;

namespace BelviDor.Accounts.Client
{
	/// <summary>
	///     Errors
	///     returned
	///     by
	///     the
	///     BelviDor
	///     Account
	///     Service.
	/// </summary>
	public class AccountServiceErrorHandler : IErrorHandler, IGetUserErrors, IGetUsersErrors, IProvisionAccountErrors, IValidateJstUserErrors, IGetUserRolesErrors, IDeleteUserErrors, IDeleteUsersErrors, IGetGroupsErrors, IProvisionGroupsErrors, IUpdateUserProfileErrors, IUpsertUserLoginErrors, IDeleteLoginErrors, IDeleteGroupErrors, IDeleteGroupsErrors, IUpdateGroupRoleErrors, IUpdateUserRoleErrors, IUpdateUserPermissionsErrors, IUpdateGroupPermissionsErrors, IGetMyProfileErrors, IUpdateUserPasswordErrors, IValidateLoginErrors, IUpdateGroupEmailErrors
	{
		/// <summary>
		///     Occurs when service is not running.
		/// </summary>
		public Func<BelviDorServiceError, bool> ServiceNotRunning { get; set; }

		/// <summary>
		/// Occurs when user is not found.
		/// </summary>
		public Func<BelviDorServiceError, bool> UserNotFound { get; set; }

		/// <summary>
		/// Occurs when tenant is not found.
		/// </summary>
		public Func<BelviDorServiceError, bool> TenantNotFound { get; set; }

		/// <summary>
		/// Occurs when group exists.
		/// </summary>
		public Func<BelviDorServiceError, bool> GroupExists { get; set; }

		/// <summary>
		/// Occurs when Duplicate login.
		/// </summary>
		public Func<BelviDorServiceError, bool> DuplicateLogin { get; set; }

		/// <summary>
		/// Occurs when login type is not valid.
		/// </summary>
		public Func<BelviDorServiceError, bool> InvalidLoginType { get; set; }

		/// <summary>
		/// Occurs when user is trying to delete self.
		/// </summary>
		public Func<BelviDorServiceError, bool> DeleteSelf { get; set; }

		/// <summary>
		/// Occurs when email is invalid.
		/// </summary>
		public Func<BelviDorServiceError, bool> InvalidEmail { get; set; }

		/// <summary>
		/// Login cannot be deleted from login type;
		/// </summary>
		public Func<BelviDorServiceError, bool> LoginCannotBeDeleted { get; set; }

		/// <summary>
		/// Occurs when group is not found.
		/// </summary>
		public Func<BelviDorServiceError, bool> GroupNotFound { get; set; }

		/// <summary>
		/// Occurs when language is not supported.
		/// </summary>
		public Func<BelviDorServiceError, bool> UnsupportedLanguage { get; set; }

		/// <summary>
		/// Occurs when password format is not valid.
		/// </summary>
		public Func<BelviDorServiceError, bool> InvalidPasswordFormat { get; set; }

		/// <summary>
		/// The error handler is implemented explicitly, so it can be reached only through
		/// IErrorHandler, not from the narrowed per-operation interfaces.
		/// </summary>
		bool IErrorHandler.HandleError(BelviDorServiceError error)
		{
			// A null error is a caller fault; it is thrown instead of being reported as unhandled.
			if (error == null)
			{
				throw new ArgumentNullException(nameof(error));
			}

			switch (error.Code)
			{
				case (int)ErrorCode.ServiceNotRunning:
					// The callback's own answer is the result: true when it handled the error. A
					// null callback gives false.
					return ServiceNotRunning?.Invoke(error) == true;
				case (int)ErrorCode.UserNotFound:
					return UserNotFound?.Invoke(error) == true;
				case (int)ErrorCode.TenantNotFound:
					return TenantNotFound?.Invoke(error) == true;
				case (int)ErrorCode.GroupExists:
					return GroupExists?.Invoke(error) == true;
				case (int)ErrorCode.DuplicateLogin:
					return DuplicateLogin?.Invoke(error) == true;
				case (int)ErrorCode.InvalidLoginType:
					return InvalidLoginType?.Invoke(error) == true;
				case (int)ErrorCode.DeleteSelf:
					return DeleteSelf?.Invoke(error) == true;
				case (int)ErrorCode.InvalidEmail:
					return InvalidEmail?.Invoke(error) == true;
				case (int)ErrorCode.LoginCannotBeDeleted:
					return LoginCannotBeDeleted?.Invoke(error) == true;
				case (int)ErrorCode.GroupNotFound:
					return GroupNotFound?.Invoke(error) == true;
				case (int)ErrorCode.UnsupportedLanguage:
					return UnsupportedLanguage?.Invoke(error) == true;
				// The InvalidPassword code maps to the InvalidPasswordFormat callback; the names
				// differ.
				case (int)ErrorCode.InvalidPassword:
					return InvalidPasswordFormat?.Invoke(error) == true;
				// Codes with no callback, including any unknown code, always return false.
				default:
					return false;
			}
		}
	}
}
