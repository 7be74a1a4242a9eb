/*
 * Holds a batch of groups to provision. Each AddGroup call checks the name and appends an
 * immutable Group that carries its uuid, name and admin flag. Groups exposes that same list
 * read-only, so groups added later also appear through it.
 */
using System;
using System.Collections.Generic;

namespace BelviDor.Accounts.Core.DomainEvents
{
    public class GroupsProvisionedEvent
    {
        private List<Group> GroupsInternal { get; } = new List<Group>();

        public IReadOnlyList<Group> Groups => GroupsInternal;

        public void AddGroup(
            Guid uuid,
            string name,
            bool isAdmin)
        {
            // A null or empty group name throws ArgumentNullException and leaves the list
            // unchanged.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            GroupsInternal.Add(
                new Group(
                    uuid,
                    name,
                    isAdmin));
        }

        public class Group
        {
            public Guid Uuid { get; }
            public string Name { get; }
            public bool IsAdmin { get; }

            public Group(
                Guid uuid,
                string name,
                bool isAdmin)
            {
                Uuid = uuid;
                Name = name;
                IsAdmin = isAdmin;
            }
        }
    }
}
