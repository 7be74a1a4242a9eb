/*
 * Read-only lookups over the context's Groups: by Uuid, by a set of Uuids, or by name ignoring
 * case. The methods return deferred queries, so they hit the database only when enumerated, which
 * must happen while the context is still alive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelviDor.Accounts.Core.DomainModels;
using BelviDor.Accounts.Core.UnitOfWork;


namespace BelviDor.Accounts.Data.Repositories
{
    internal class GroupRepository : IGroupRepository
    {
        private AccountsContext Context { get; }

        public GroupRepository(AccountsContext context)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public IEnumerable<Group> GetAll()
        {
            return Context.Groups.AsEnumerable();
        }

        public Group Find(Guid uuid)
        {
            return Context.Groups.FirstOrDefault(g => g.Uuid == uuid);
        }

        public IEnumerable<Group> FindAll(IEnumerable<Guid> uuids)
        {
            if (uuids == null) {
                throw new ArgumentNullException(nameof(uuids));
            }

            // The Uuid collection becomes an IN list in the SQL, and an empty collection matches
            // no groups.
            return Context.Groups
                .Where(g => uuids.Contains(g.Uuid))
                .AsEnumerable();
        }

        public IEnumerable<Group> FindByNames(IEnumerable<string> groupNames)
        {
            if (groupNames == null) {
                throw new ArgumentNullException(nameof(groupNames));
            }

            // Both the requested names and the stored names are lowered, so a request for "Admins"
            // finds a group stored as "admins".
            groupNames = groupNames.Select(g => g.ToLower());

            return Context.Groups
                .Where(g => groupNames.Contains(g.Name.ToLower()))
                .AsEnumerable();
        }
    }
}
