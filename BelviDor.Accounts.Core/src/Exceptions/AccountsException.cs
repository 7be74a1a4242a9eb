/*
 * Accounts domain errors, where each subclass fixes one AccountsErrorCodes value and a message
 * template for its constructor arguments. The base constructor formats the template with its
 * arguments into Exception.Message, stores the code, and keeps each argument's text in Parameters.
 * Parameters follows argument order, not the order the placeholders appear in the message, so a
 * catcher can read the code and parts without parsing the text.
 */
using System;
using System.Linq;
using BelviDor.Accounts.Shared;

namespace BelviDor.Accounts.Core.Exceptions
{
    /// <summary>
    /// Base of the accounts domain errors. Code is one of the AccountsErrorCodes values and
    /// Parameters are the values placed into the message, so the service can answer with an Error.
    /// </summary>
    public abstract class AccountsException : Exception
    {
        public int Code { get; }

        public string[] Parameters { get; }

        /// <summary>
        /// Every placeholder index in the template must be below the argument count, or
        /// string.Format throws FormatException before the exception exists. A template with no
        /// placeholders and no arguments, as in DuplicateLoginException, formats to itself and
        /// leaves Parameters empty.
        /// </summary>
        protected AccountsException(int code, string message, params object[] parameters)
            : base(string.Format(message, parameters))
        {
            Code = code;
            // A null argument stays null here, while string.Format writes it as empty text in the
            // message. For example, a Guid argument becomes its default hyphenated text, such as
            // "xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx".
            Parameters = parameters.Select(p => p?.ToString()).ToArray();
        }
    }

    public class UserNotFoundException : AccountsException
    {
        public UserNotFoundException(Guid userUuid)
            : base(AccountsErrorCodes.UserNotFound, "User {0} was not found.", userUuid)
        {
        }
    }

    public class TenantNotFoundException : AccountsException
    {
        public TenantNotFoundException(Guid tenantUuid)
            : base(AccountsErrorCodes.TenantNotFound, "Tenant {0} was not found.", tenantUuid)
        {
        }
    }

    public class GroupExistsException : AccountsException
    {
        public GroupExistsException(string name)
            : base(AccountsErrorCodes.GroupExists, "A group named {0} already exists.", name)
        {
        }
    }

    public class DuplicateLoginException : AccountsException
    {
        public DuplicateLoginException()
            : base(AccountsErrorCodes.DuplicateLogin, "The login is already used by another user.")
        {
        }
    }

    public class InvalidLoginTypeException : AccountsException
    {
        public InvalidLoginTypeException(string loginType)
            : base(AccountsErrorCodes.InvalidLoginType, "{0} is not a valid login type.", loginType)
        {
        }
    }

    public class DeleteSelfException : AccountsException
    {
        public DeleteSelfException(Guid userUuid)
            : base(AccountsErrorCodes.DeleteSelf, "User {0} cannot delete itself.", userUuid)
        {
        }
    }

    public class InvalidEmailException : AccountsException
    {
        public InvalidEmailException(string emailAddress)
            : base(AccountsErrorCodes.InvalidEmail, "{0} is not a valid email address.", emailAddress)
        {
        }
    }

    public class LoginCannotBeDeletedException : AccountsException
    {
        /// <summary>
        /// The arguments are passed as user, type, name, so Parameters holds them in that order,
        /// but the message reads them as {1}, {2}, {0}: type, name, then user.
        /// </summary>
        public LoginCannotBeDeletedException(Guid userUuid, DomainModels.AuthenticationType authenticationType, string userName)
            : base(AccountsErrorCodes.LoginCannotBeDeleted, "The {1} login {2} is the last login of user {0} and cannot be deleted.", userUuid, authenticationType, userName)
        {
        }
    }

    public class GroupNotFoundException : AccountsException
    {
        public GroupNotFoundException(Guid groupUuid)
            : base(AccountsErrorCodes.GroupNotFound, "Group {0} was not found.", groupUuid)
        {
        }
    }

    public class UnsupportedLanguageException : AccountsException
    {
        public UnsupportedLanguageException(string language)
            : base(AccountsErrorCodes.UnsupportedLanguage, "The language {0} is not supported.", language)
        {
        }
    }

    public class InvalidPasswordFormatException : AccountsException
    {
        public InvalidPasswordFormatException()
            : base(AccountsErrorCodes.InvalidPasswordFormat, "The password does not meet the password rules.")
        {
        }
    }
}
