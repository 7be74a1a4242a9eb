/*
 * Turns a numeric error code from the account service into a message from the shared string
 * resources. AccountServiceClient passes a new instance of it to its base class constructor.
 */
using System;
using BelviDor.Shared.Client;
using GartaDex.Resources;

namespace BelviDor.Accounts.Client
{
	/// <summary>
	/// Localize error messages from accounts service.
	/// </summary>
	public class ErrorLocalizer : IMessageLocalizer
	{
		/// <summary>
		/// Returns the resource message for code, or null for any code without a case;
		/// UnsupportedLanguage, which the error handler routes, falls through to that null.
		/// </summary>
		public string GetTranslatedError(Int32 code, String[] parameters)
		{
			switch (code)
			{
				case (int)BelviDor.Accounts.Client.ErrorCode.ServiceNotRunning:
					// The string array fills the resource's format items in order, so
					// parameters[0] replaces {0}; a format item past the array's end makes
					// string.Format throw FormatException.
					return string.Format(StringResources.InvalidConfigurationServiceUriMessage, parameters);
				case (int)BelviDor.Accounts.Client.ErrorCode.UserNotFound:
					return string.Format(StringResources.BelviDorUserNotFoundMessage, parameters);
				case (int)BelviDor.Accounts.Client.ErrorCode.TenantNotFound:
					return string.Format(StringResources.BelviDorTenantNotFoundMessage, parameters);
				case (int)BelviDor.Accounts.Client.ErrorCode.GroupExists:
					return string.Format(StringResources.BelviDorGroupExistsMessage, parameters);
				case (int)BelviDor.Accounts.Client.ErrorCode.DuplicateLogin:
					// This message is returned unformatted, so any parameters are ignored.
					return StringResources.BelviDorDuplicateLoginMessageV2;
				case (int)BelviDor.Accounts.Client.ErrorCode.InvalidLoginType:
					return string.Format(StringResources.BelviDorInvalidLoginTypeMessage, parameters);
				case (int)BelviDor.Accounts.Client.ErrorCode.DeleteSelf:
					return string.Format(StringResources.BelviDorDeleteSelfMessage, parameters);
				case (int)BelviDor.Accounts.Client.ErrorCode.InvalidEmail:
					return string.Format(StringResources.BelviDorInvalidEmailMessage, parameters);
				case (int)BelviDor.Accounts.Client.ErrorCode.LoginCannotBeDeleted:
					return string.Format(StringResources.BelviDorLoginCannotBeDeletedMessage, parameters);
				case (int)BelviDor.Accounts.Client.ErrorCode.GroupNotFound:
					return string.Format(StringResources.BelviDorGroupNotFoundMessage, parameters);
				case (int)BelviDor.Accounts.Client.ErrorCode.InvalidPassword:
					// Also unformatted, so parameters have no effect on the password message.
					return StringResources.BelviDorInvalidPasswordFormatMessage;
				default:
					return null;
			}
		}
	}
}
