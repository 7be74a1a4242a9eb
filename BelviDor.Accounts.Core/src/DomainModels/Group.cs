using BelviDor.Accounts.Core.Exceptions;
using System;
using System.Linq.Expressions;

namespace BelviDor.Accounts.Core.DomainModels
{
    /// <summary>
    /// A user group.
    /// </summary>
    public class Group
    {
        /// <summary>
        /// Unique identifier.
        /// </summary>
        public Guid Uuid { get; protected set; }

        /// <summary>
        /// Name of the group.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// True if the group has admin rights in Jet. Users inherit the admin flag from a group when they are a member of it.
        /// If IsAdmin is true, CanCreateDataSources must also be true.
        /// </summary>
        public bool IsAdmin { get; protected set; }

        /// <summary>
        /// True if the group has creates datasources in Jet. Users inherit the admin flag from a group when they are a member of it.
        /// If IsAdmin is true, CanCreateDataSources must also be true.
        /// </summary>
        public bool CanCreateDataSources { get; protected set; }

        /// <summary>
        /// Create a new group.
        /// </summary>
        /// <param name="uuid">The uuid of the group (use Guid.NewGuid()).</param>
        /// <param name="name">The group name.</param>
        /// <param name="isAdmin">Indicates whether the group is an admin group or not.</param>
        public Group(Guid uuid, string name, bool isAdmin = false)
        {
            Uuid = uuid;
            UpdateName(name);
            // Runs after the name is validated; an admin group starts with CanCreateDataSources
            // set to true.
            UpdateAdminRole(isAdmin);
        }

        /// <summary>
        /// Update the name of the group.
        /// </summary>
        /// <param name="name">The new name.</param>
        public void UpdateName(string name)
        {
            // Whitespace-only names are reported as ArgumentNullException.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            Name = name;
        }

        /// <summary>
        /// Toggles whether the users in the group is permitted to create
        /// datasource materializations or not. Must be false if IsAdmin
        /// is true.
        /// </summary>
        /// <returns>True if succeeded, false if not allowed to change.</returns>
        public virtual bool TrySetCanCreateDataSources(bool canCreateDataSources)
        {
            // Admin groups refuse every change, which keeps CanCreateDataSources true while
            // IsAdmin is true. Setting the current value also returns false.
            if (IsAdmin == false && CanCreateDataSources != canCreateDataSources)
            {
                CanCreateDataSources = canCreateDataSources;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Toggles whether the users in the group is admins in Jet or not.
        /// Automatically toggles whether the group can create datasources.
        /// </summary>
        public virtual void UpdateAdminRole(bool isAdmin)
        {
            // Clearing admin leaves CanCreateDataSources as it was, so a former admin group can
            // still create data sources until that flag is changed.
            IsAdmin = isAdmin;

            // Assert CanCreateDataSources is true if IsAdmin.
            if (isAdmin)
            {
                CanCreateDataSources = true;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (Group)obj;
            // Identity is by Uuid only; name and flags are ignored.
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
        /// Internal constructor for persistance.
        /// </summary>
        protected Group()
        {
        }

        /// <summary>
        /// Properties used for persistence.
        /// </summary>
        public static class Persistance
        {
            /// <summary>
            /// Key selector.
            /// </summary>
            public static Expression<Func<Group, object>> Key { get; } = g => new { g.Id, g.TenantId };

            /// <summary>
            /// Id selector.
            /// </summary>
            public static Expression<Func<Group, long>> Id { get; } = g => g.Id;

            /// <summary>
            /// TenantId selector.
            /// </summary>
            public static Expression<Func<Group, long>> TenantId { get; } = g => g.TenantId;
            
            /// <summary>
            /// Uuid property.
            /// </summary>
            public static Expression<Func<Group, Guid>> Uuid { get; } = g => g.Uuid;

            /// <summary>
            /// Name property
            /// </summary>
            public static Expression<Func<Group, string>> Name { get; } = g => g.Name;

            /// <summary>
            /// IsAdmin flag property.
            /// </summary>
            public static Expression<Func<Group, bool>> IsAdmin { get; } = g => g.IsAdmin;
        }
    }
}
