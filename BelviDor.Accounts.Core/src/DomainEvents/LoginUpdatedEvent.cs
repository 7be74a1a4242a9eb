/*
 * Records a user's new or changed login: the user's uuid, the user name and its authentication
 * type, all fixed at construction. The constructor's parameter named uuid fills UserUuid.
 */
using BelviDor.Accounts.Core.DomainModels;
using System;

namespace BelviDor.Accounts.Core.DomainEvents
{
    public class LoginUpdatedEvent
    {
        public LoginUpdatedEvent(Guid uuid, string userName, AuthenticationType authenticationType)
        {
            UserUuid = uuid;
            UserName = userName;
            AuthenticationType = authenticationType;
        }

        public Guid UserUuid { get; }
        public string UserName { get; }
        public AuthenticationType AuthenticationType { get; }
    }
}
