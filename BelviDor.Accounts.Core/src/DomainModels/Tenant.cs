using BelviDor.Accounts.Core.Exceptions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;

namespace BelviDor.Accounts.Core.DomainModels
{
    /// <summary>
    /// A Jet tenant is a database that governs several users.
    /// </summary>
    public class Tenant
    {
        /// <summary>
        /// The Uuid of the tenant is the tenant's legacy token for 
        /// connecting to the Jet service, as well as a legacy unique id.
        /// </summary>
        public Guid Uuid { get; protected set; }

        /// <summary>
        /// Read-only view over the protected collection, so callers can enumerate users but must go
        /// through the provisioning methods to change them.
        /// </summary>
        public IReadOnlyCollection<User> UserCollection => Users;

        public IReadOnlyCollection<Group> GroupCollection => Groups;

        /// <summary>
        /// Protected virtual so the persistence mapping can reach it through the Persistance
        /// selectors and an ORM can substitute its own collection.
        /// </summary>
        protected virtual Collection<User> Users { get; set; }
        protected virtual Collection<Group> Groups { get; set; }

        /// <summary>
        /// Constructor is invoked by the tenant service. The uuid will be
        /// the same as the orgId for all the accounts.
        /// </summary>
        /// <param name="uuid">The tenant uuid</param>
        public Tenant(Guid uuid)
        {
            // Uuid is the only value Equals and GetHashCode use, so two Tenant objects with the
            // same uuid count as the same tenant.
            Uuid = uuid;
            Users = new Collection<User>();
            Groups = new Collection<Group>();
        }

        /// <summary>
        /// Add a user to the tenant.
        /// </summary>
        /// <param name="fullName">User's full name.</param>
        /// <param name="emailAddress">User's email address.</param>
        /// <param name="isAdmin">Should the user have admin privileges in Jet?</param>
        /// <param name="defaultLoginType">The type of the default login.</param>
        /// <param name="defaultLoginUsername">The username for the default login.</param>
        /// <param name="password">The password, if the default login is Jet.</param>
        /// <returns>The user.</returns>
        public virtual User ProvisionAccount(string fullName, string emailAddress, AuthenticationType defaultLoginType, string defaultLoginUsername, bool isAdmin, string password = null)
        {
            var login = new Login(defaultLoginType, defaultLoginUsername);

            // Only Jet logins carry a password; for other types the password argument is ignored
            // and Password and Salt stay null.
            if (defaultLoginType == AuthenticationType.Jet)
            {
                login.SetPassword(password);
            }

            // A Jet login matches by username alone, because its freshly salted hash never equals
            // a stored one. Other types match by Login.Equals, which compares type, username,
            // password, salt and expiration.
            var existingLoginUser = (defaultLoginType == AuthenticationType.Jet)
                ? UserCollection.FirstOrDefault(u => u.LoginCollection.Any(l => l.UserName == login.UserName))
                : UserCollection.FirstOrDefault(u => u.LoginCollection.Contains(login));

            if (existingLoginUser != null)
            {
                // An existing match is reused rather than duplicated; this throws
                // DuplicateLoginException unless that user is currently a group user.
                existingLoginUser.ReactivateGroupUser(fullName, emailAddress, isAdmin);
                return existingLoginUser;
            }

            var profile = new Profile(fullName, emailAddress);
            var user = new User(Guid.NewGuid(), profile, login, isAdmin);

            Users.Add(user);
            return user;
        }

        /// <summary>
        /// Create a "group user".
        /// </summary>
        /// <param name="fullName">The full name.</param>
        /// <param name="emailAddress">The email address.</param>
        /// <param name="defaultLoginType">The default login type.</param>
        /// <param name="defaultLoginUsername">The default login username.</param>
        /// <returns>The user.</returns>
        /// <exception cref="DuplicateLoginException">Thrown if the login already exists.</exception>
        public virtual User ProvisionGroupUser(string fullName, string emailAddress, AuthenticationType defaultLoginType, string defaultLoginUsername)
        {
            var login = new Login(defaultLoginType, defaultLoginUsername);

            // A Jet login matches by username alone, because a stored Jet login may carry a password
            // and salt that this one lacks. Other types match by Login.Equals.
            var existing = (defaultLoginType == AuthenticationType.Jet)
                ? UserCollection.FirstOrDefault(u => u.LoginCollection.Any(l => l.UserName == login.UserName))
                : UserCollection.FirstOrDefault(u => u.LoginCollection.Contains(login));
            if (existing != null)
            {
                throw new DuplicateLoginException();
            }

            var profile = new Profile(fullName, emailAddress);
            bool isGroupUser = true;

            // Group users are always created without admin rights.
            var user = new User(Guid.NewGuid(), profile, login, false, isGroupUser);
            Users.Add(user);
            return user;
        }

        /// <summary>
        /// Create a new group.
        /// </summary>
        /// <param name="name">The group name.</param>
        /// <param name="isAdmin">Indicates if the group is admin (optional).</param>
        /// <exception cref="GroupExistsException">Thrown if the group already exists.</exception>
        public virtual Group ProvisionGroup(string name, bool isAdmin = false)
        {
            // Names are compared case-insensitively, so "Sales" and "SALES" cannot both exist.
            if (GroupCollection.Any(g => g.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)))
            {
                throw new GroupExistsException(name);
            }

            var group = new Group(Guid.NewGuid(), name, isAdmin);
            Groups.Add(group);
            return group;
        }

        /// <summary>
        /// Deprovisions the account with the specified uuid.
        /// </summary>
        /// <param name="userUuid">The uuid of the user to deprovision.</param>
        public virtual void DeprovisionAccount(Guid userUuid)
        {
            // An unknown uuid is ignored rather than reported.
            var user = Users.FirstOrDefault(u => u.Uuid == userUuid);
            if (user != null)
            {
                // The user stays in the tenant; it only becomes a group user without admin rights,
                // so a later ProvisionAccount with the same login can reactivate it.
                user.ConvertToGroupUser();
            }
        }

        /// <summary>
        /// Deprovisions the group with the specified uuid.
        /// </summary>
        /// <param name="groupUuid">The uuid of the group to deprovision.</param>
        public virtual void DeprovisionGroup(Guid groupUuid)
        {
            // Unlike accounts, a group is removed from the collection outright; an unknown uuid is
            // a no-op.
            var group = Groups.FirstOrDefault(u => u.Uuid == groupUuid);
            if (group != null)
            {
                Groups.Remove(group);
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (Tenant)obj;
            return (Uuid == other.Uuid);
        }

        public override int GetHashCode()
        {
            return Uuid.GetHashCode();
        }

        protected long Id { get; set; }

        /// <summary>
        /// Internal use only.
        /// </summary>
        protected Tenant()
        {
        }

        /// <summary>
        /// Properties used for persistence mapping.
        /// </summary>
        public static class Persistance
        {
            /// <summary>
            /// Key and Id select the same surrogate column; the Guid is not the storage key.
            /// </summary>
            public static Expression<Func<Tenant, long>> Key { get; } = t => t.Id;
            public static Expression<Func<Tenant, long>> Id { get; } = t => t.Id;
            public static Expression<Func<Tenant, Guid>> Uuid { get; } = t => t.Uuid;

            public static Expression<Func<Tenant, ICollection<User>>> Users { get; } = t => t.Users;
            public static Expression<Func<Tenant, ICollection<Group>>> Groups { get; } = t => t.Groups;
        }
    }
}
