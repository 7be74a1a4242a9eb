/*
 * Names the user and the authentication type whose login was removed. Both values are set once at
 * construction.
 */
using BelviDor.Accounts.Core.DomainModels;
using System;

namespace BelviDor.Accounts.Core.DomainEvents
{
    public class LoginDeletedEvent
    {
        public LoginDeletedEvent(Guid userUuid, AuthenticationType loginType)
        {
            UserUuid = userUuid;
            LoginType = loginType;
        }

        public Guid UserUuid { get; }
        public AuthenticationType LoginType { get; }
    }
}
