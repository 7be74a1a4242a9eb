/*
 * Carries a group's uuid and its new data-source creation flag, both fixed at construction and
 * read-only afterwards.
 */
using System;

namespace BelviDor.Accounts.Core.DomainEvents
{
    public class GroupPermissionsUpdatedEvent
    {
        public GroupPermissionsUpdatedEvent(Guid groupUuid, bool canCreateDataSources)
        {
            GroupUuid = groupUuid;
            CanCreateDataSources = canCreateDataSources;
        }
        
        public Guid GroupUuid { get; }
        public bool CanCreateDataSources { get; }
    }
}
