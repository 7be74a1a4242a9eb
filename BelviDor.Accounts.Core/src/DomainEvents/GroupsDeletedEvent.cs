/*
 * Gathers the uuids of deleted groups through AddGroup and exposes them as a read-only view, with
 * duplicates kept.
 */
using System;
using System.Collections.Generic;

namespace BelviDor.Accounts.Core.DomainEvents
{
    public class GroupsDeletedEvent
    {
        private List<Guid> GroupsInternal { get; } = new List<Guid>();

        public IReadOnlyList<Guid> GroupUuids => GroupsInternal;

        public void AddGroup(Guid uuid)
        {
            GroupsInternal.Add(uuid);
        }
    }
}
