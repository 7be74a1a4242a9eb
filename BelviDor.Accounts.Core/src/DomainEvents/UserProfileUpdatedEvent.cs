/*
 * Carries a user's uuid with the full name and email from a profile update, all fixed at
 * construction.
 */
using System;

namespace BelviDor.Accounts.Core.DomainEvents
{
    public class UserProfileUpdatedEvent
    {
        public UserProfileUpdatedEvent(Guid userUuid, string fullName, string email)
        {
            UserUuid = userUuid;
            FullName = fullName;
            Email = email;
        }

        public Guid UserUuid { get; }
        public string FullName { get; }
        public string Email { get; }
    }
}
