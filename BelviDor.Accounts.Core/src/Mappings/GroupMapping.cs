/*
 * Copies a Group domain object's identifier, name, admin flag and data-source creation permission
 * into a new GroupModel. The constructor rejects null, so Build can read Group without checks.
 */
using System;
using BelviDor.Accounts.Shared;
using BelviDor.Accounts.Core.DomainModels;

namespace BelviDor.Accounts.Core.Mappings
{
    internal class GroupMapping
    {
        private Group Group { get; }

        public GroupMapping(Group group)
        {
            if (group == null)
            {
                throw new ArgumentNullException(nameof(group));
            }

            Group = group;
        }

        /// <summary>
        /// Each call returns a fresh model, and no state carries over between calls.
        /// </summary>
        public GroupModel Build()
        {
            return new GroupModel
            {
                Uuid = Group.Uuid,
                Name = Group.Name,
                IsAdmin = Group.IsAdmin,
                CanCreateDataSources = Group.CanCreateDataSources
            };
        }
    }
}
