using GartaDex;
using BelviDor.Accounts.Core.Exceptions;
using BelviDor.Accounts.Core.Utilities;
using System;
using System.Linq.Expressions;

namespace BelviDor.Accounts.Core.DomainModels
{
    /// <summary>
    /// A login represents a username and password combination that 
    /// can be used to allow access to Jet. Typically each user will
    /// have one login, but some may receive access via AD or Google and
    /// so have two.
    /// </summary>
    public class Login
    {
        /// <summary>
        /// The type of login this is. Either Google, Active Directory or
        /// Jet. A user should have one login in Jet, plus logins for each
        /// external authenticatiton provider.
        /// </summary>
        public AuthenticationType AuthenticationType { get; protected set; }

        /// <summary>
        /// Username for the login.
        /// </summary>
        public string UserName { get; protected set; }

        /// <summary>
        /// Optional expiration.
        /// </summary>
        public DateTime? Expiration { get; protected set; }

        /// <summary>
        /// The login's password, if the authentication type is Jet.
        /// </summary>
        public string Password { get; protected set; }

        /// <summary>
        /// The password salt, if the authentication type is Jet.
        /// </summary>
        public string Salt { get; protected set; }

        /// <summary>
        /// Create a new user login.
        /// </summary>
        /// <param name="type">The authentication type.</param>
        /// <param name="username">The login username.</param>
        public Login(AuthenticationType type, string username)
        {
            AuthenticationType = type;
            // SetUsername rejects null, empty or whitespace usernames with ArgumentNullException.
            SetUsername(username);
        }

        /// <summary>
        /// Set the username.
        /// </summary>
        /// <param name="username">The username.</param>
        public void SetUsername(string username)
        {
            if (string.IsNullOrWhiteSpace(username))
            {
                throw new ArgumentNullException(nameof(username));
            }

            UserName = username;
        }

        /// <summary>
        /// Set the login password, if login type is Jet.
        /// </summary>
        /// <param name="password">The password.</param>
        public void SetPassword(string password)
        {
            // Whitespace-only passwords are reported as ArgumentNullException, the same as null.
            if (string.IsNullOrWhiteSpace(password))
            {
                throw new ArgumentNullException(nameof(password));
            }

            // The format check runs on the plain text, before hashing.
            if (!password.IsValidPasswordFormat())
            {
                throw new InvalidPasswordFormatException();
            }

            // A new salt is generated on every call, so setting the same password twice stores
            // different hashes.
            var salt = HashUtility.GenerateSalt();
            password = HashUtility.Hash(password, salt);

            // Salt and hash are assigned together only after validation succeeds, so a rejected
            // password leaves the previous pair intact.
            Salt = salt;
            Password = password;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (Login)obj;

            // Equality includes the hash and salt, so two Jet logins for the same user name are
            // unequal unless they share the same stored hash.
            if (AuthenticationType != other.AuthenticationType) return false;
            if (UserName != other.UserName) return false;
            if (Password != other.Password) return false;
            if (Salt != other.Salt) return false;
            if (Expiration != other.Expiration) return false;

            return true;
        }

        public override int GetHashCode()
        {
            // XOR of the same fields Equals compares, so equal logins always produce equal hash
            // codes.
            return 0 ^
                AuthenticationType.GetHashCode() ^
                (UserName?.GetHashCode() ?? 0) ^
                (Password?.GetHashCode() ?? 0) ^
                (Salt?.GetHashCode() ?? 0) ^
                (Expiration.HasValue ? Expiration.GetHashCode() : 0);
        }

        /// <summary>
        /// ORM internal use only.
        /// </summary>
        protected long Id { get; set; }

        /// <summary>
        /// ORM internal use only.
        /// </summary>
        protected long UserId { get; set; }

        /// <summary>
        /// ORM internal use only.
        /// </summary>
        protected long TenantId { get; set; }

        /// <summary>
        /// Internal use only.
        /// </summary>
        protected Login()
        {
        }

        /// <summary>
        /// Properties used for persistence mapping.
        /// </summary>
        public static class Persistance
        {
            /// <summary>
            /// Composite key: a login is identified by its own id together with its owning user and
            /// tenant.
            /// </summary>
            public static Expression<Func<Login, object>> Key { get; } = l => new { l.Id, l.UserId, l.TenantId };

            public static Expression<Func<Login, long>> Id { get; } = l => l.Id;
            public static Expression<Func<Login, long>> UserId { get; } = l => l.UserId;
            public static Expression<Func<Login, long>> TenantId { get; } = l => l.TenantId;
            /// <summary>
            /// Links the login to the user through that user's composite key of user id and tenant
            /// id.
            /// </summary>
            public static Expression<Func<Login, object>> UserForeignKey { get; } = l => new { l.UserId, l.TenantId };

            public static Expression<Func<Login, AuthenticationType>> LoginType { get; } = l => l.AuthenticationType;
            public static Expression<Func<Login, string>> Username { get; } = l => l.UserName;
            public static Expression<Func<Login, string>> Password { get; } = u => u.Password;
            public static Expression<Func<Login, string>> Salt { get; } = u => u.Salt;
        }
    }
}
