/*
 * Reads users by uuid, or by authentication type plus user name. GetAll can include or skip group
 * users.
 */
using BelviDor.Accounts.Core.DomainModels;
using System;
using System.Collections.Generic;

namespace BelviDor.Accounts.Core.UnitOfWork
{
    public interface IUserRepository
    {
        IEnumerable<User> GetAll(bool includeGroupUsers);
        User Find(Guid uuid);
        User Find(AuthenticationType authenticationType, string userName);
    }
}
