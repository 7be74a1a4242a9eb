using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using BelviDor.Accounts.Core.Exceptions;

namespace BelviDor.Accounts.Core.DomainModels
{
    /// <summary>
    /// A user of BelviDor.
    /// The underlying Jet user will have the same uuid for security purposes.
    /// </summary>
    public class User
    {
        /// <summary>
        /// Get the uuid of the user.
        /// </summary>
        public Guid Uuid { get; protected set; }

        /// <summary>
        /// Indicates whether the user has admin rights or not.
        /// </summary>
        public bool IsAdmin { get; protected set; }

        /// <summary>
        /// Indicates whether the user is a "group user". 
        /// Group users are users that have been auto-created by a JWT token.
        /// </summary>
        public bool IsGroupUser { get; protected set; }

        /// <summary>
        /// Toggle ability to create data source materializations.
        /// If IsAdmin is true, CanCreateDataSources must also be true.
        /// </summary>
        public bool CanCreateDataSources { get; protected set; }

        /// <summary>
        /// Virtual so an ORM can supply lazily loaded related objects.
        /// </summary>
        public virtual Profile Profile { get; protected set; }

        public virtual Tenant Tenant { get; protected set; }

        public IReadOnlyCollection<Login> LoginCollection => Logins;

        protected virtual Collection<Login> Logins { get; set; }

        public User(Guid uuid, Profile profile, Login defaultLogin, bool isAdmin, bool isGroupUser = false)
        {
            if (profile == null)
            {
                throw new ArgumentNullException(nameof(profile));
            }

            if (defaultLogin == null)
            {
                throw new ArgumentNullException(nameof(defaultLogin));
            }

            Uuid = uuid;
            Profile = profile;
            // Runs the shared rule that makes admins able to create data sources.
            UpdateAdminRole(isAdmin);
            IsGroupUser = isGroupUser;

            Logins = new Collection<Login>();
            // A user always starts with exactly one login, and DeleteLogin keeps at least one.
            Logins.Add(defaultLogin);

            if (IsAdmin)
            {
                CanCreateDataSources = true;
            }
        }

        public void ReactivateGroupUser(string fullName, string emailAddress, bool isAdmin)
        {
            // Only group users can be reactivated; a regular user with the same login is treated
            // as a duplicate.
            if (!IsGroupUser)
            {
                throw new DuplicateLoginException();
            }

            IsGroupUser = false;

            UpdateAdminRole(isAdmin);

            // Blank values keep the existing profile data instead of overwriting it.
            if (!String.IsNullOrWhiteSpace(fullName))
            {
                Profile.SetFullName(fullName);
            }

            if (!String.IsNullOrWhiteSpace(emailAddress))
            {
                Profile.SetEmailAddress(emailAddress);
            }
        }

        public void MapIdentity(AuthenticationType type, string username)
        {
            // At most one login per authentication type: a second mapping for a type renames the
            // existing login.
            var existing = Logins.FirstOrDefault(l => l.AuthenticationType == type);
            if (existing == null)
            {
                Logins.Add(new Login(type, username));
            }
            else
            {
                // Renaming keeps the existing password hash and salt.
                existing.SetUsername(username);
            }
        }

        public virtual void DeleteLogin(AuthenticationType authenticationType)
        {
            var existing = Logins.FirstOrDefault(l => l.AuthenticationType == authenticationType);
            if (existing != null)
            {
                // Deleting the last remaining login is refused, so a user always has a way to sign
                // in. An absent type is ignored.
                if (Logins.Count == 1)
                {
                    throw new LoginCannotBeDeletedException(Uuid, authenticationType, existing.UserName);
                }

                Logins.Remove(existing);
            }
        }

        public void UpdateAdminRole(bool isAdmin)
        {
            IsAdmin = isAdmin;

            // Assert CanCreateDataSources is true if IsAdmin.
            if (IsAdmin)
            {
                CanCreateDataSources = true;
            }
        }

        public void ConvertToGroupUser()
        {
            // Admin is cleared directly, not through UpdateAdminRole, so CanCreateDataSources
            // keeps its current value.
            IsGroupUser = true;
            IsAdmin = false;
        }

        /// <summary>
        /// Toggles whether the user is permitted to create
        /// datasource materializations or not. Must be false if IsAdmin
        /// is true.
        /// </summary>
        /// <returns>True if succeeded, false if not allowed to change.</returns>
        public bool TrySetCanCreateDataSources(bool canCreateDataSources)
        {
            // Admins always refuse changes, and a request for the current value also returns
            // false.
            if (IsAdmin == false && CanCreateDataSources != canCreateDataSources)
            {
                CanCreateDataSources = canCreateDataSources;
                return true;
            }

            return false;
        }

        public void UpdatePassword(string password)
        {
            // Does nothing when the user has no Jet login. Otherwise SetPassword's validation
            // exceptions reach the caller.
            LoginCollection.FirstOrDefault(l => l.AuthenticationType == AuthenticationType.Jet)?.SetPassword(password);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (User)obj;
            return (Uuid == other.Uuid);
        }

        public override int GetHashCode()
        {
            return Uuid.GetHashCode();
        }

        /// <summary>
        /// ORM internal use only.
        /// </summary>
        protected long Id { get; set; }

        /// <summary>
        /// ORM internal use only.
        /// </summary>
        protected long TenantId { get; set; }

        /// <summary>
        /// Internal use only.
        /// </summary>
        protected User()
        {
        }

        /// <summary>
        /// Properties used for persistence mapping.
        /// </summary>
        public static class Persistance
        {
            public static Expression<Func<User, object>> Key { get; } = u => new { u.Id, u.TenantId };

            public static Expression<Func<User, long>> Id { get; } = u => u.Id;
            public static Expression<Func<User, bool>> IsAdmin { get; } = u => u.IsAdmin;
            public static Expression<Func<User, bool>> IsGroupUser { get; } = u => u.IsGroupUser;

            // FKs
            public static Expression<Func<User, long>> TenantId { get; } = u => u.TenantId;

            public static Expression<Func<User, Tenant>> Tenant { get; } = u => u.Tenant;

            public static Expression<Func<User, Guid>> Uuid { get; } = u => u.Uuid;

            public static Expression<Func<User, Profile>> Profile { get; } = u => u.Profile;

            public static Expression<Func<User, ICollection<Login>>> Logins { get; } = u => u.Logins;
        }

        public static class Operations
        {
            public static Expression<Func<User, bool>> GetFilterByLoginExpression(AuthenticationType authenticationType, string userName)
            {
                // Usernames match case-insensitively here, unlike the case-sensitive comparison in
                // Login.Equals and ProvisionAccount.
                return u => u.Logins.Any(l => l.UserName.Equals(userName, StringComparison.InvariantCultureIgnoreCase) && l.AuthenticationType == authenticationType);
            }
        }
    }
}
