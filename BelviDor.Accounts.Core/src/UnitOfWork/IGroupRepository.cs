/*
 * Reads groups all at once, by a single uuid, by a set of uuids or by a set of names.
 */
using BelviDor.Accounts.Core.DomainModels;
using System;
using System.Collections.Generic;

namespace BelviDor.Accounts.Core.UnitOfWork
{
    public interface IGroupRepository
    {
        IEnumerable<Group> GetAll();
        Group Find(Guid uuid);
        IEnumerable<Group> FindAll(IEnumerable<Guid> uuids);
        IEnumerable<Group> FindByNames(IEnumerable<string> groupNames);
    }
}
