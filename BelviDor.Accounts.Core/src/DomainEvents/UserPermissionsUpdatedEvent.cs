/*
 * Carries a user's uuid and new data-source creation flag, both fixed at construction and
 * read-only afterwards.
 */
using System;

namespace BelviDor.Accounts.Core.DomainEvents
{
    public class UserPermissionsUpdatedEvent
    {
        public UserPermissionsUpdatedEvent(Guid userUuid, bool canCreateDataSources)
        {
            UserUuid = userUuid;
            CanCreateDataSources = canCreateDataSources;
        }
        
        public Guid UserUuid { get; }
        public bool CanCreateDataSources { get; }
    }
}
