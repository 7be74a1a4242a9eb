/*
 * Carries a group's uuid and its new admin flag, both set once in the constructor.
 */
using System;

namespace BelviDor.Accounts.Core.DomainEvents
{
    public class GroupRoleUpdatedEvent
    {
        public GroupRoleUpdatedEvent(Guid groupUuid, bool isAdmin)
        {
            GroupUuid = groupUuid;
            IsAdmin = isAdmin;
        }

        public Guid GroupUuid { get; }
        public bool IsAdmin { get; }
    }
}
