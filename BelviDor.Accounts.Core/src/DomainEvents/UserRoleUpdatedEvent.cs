/*
 * Carries a user's uuid and new admin flag, both set once in the constructor.
 */
using System;

namespace BelviDor.Accounts.Core.DomainEvents
{
    public class UserRoleUpdatedEvent
    {
        public UserRoleUpdatedEvent(Guid userUuid, bool isAdmin)
        {
            UserUuid = userUuid;
            IsAdmin = isAdmin;
        }
        
        public Guid UserUuid { get; }
        public bool IsAdmin { get; }
    }
}
