/*
 * Queries users in the shared context by Uuid or by login, with an option to leave out users
 * marked as group users. Results are deferred, so they run when enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelviDor.Accounts.Core.DomainModels;
using BelviDor.Accounts.Core.UnitOfWork;


namespace BelviDor.Accounts.Data.Repositories
{
    internal class UserRepository : IUserRepository
    {
        private AccountsContext Context { get; }

        public UserRepository(AccountsContext context)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public IEnumerable<User> GetAll(bool includeGroupUsers)
        {
            IQueryable<User> result = Context.Users;

            // When includeGroupUsers is false, the IsGroupUser filter becomes part of the database
            // query rather than being applied in memory.
            if (!includeGroupUsers) {
                result = result.Where(u => !u.IsGroupUser);
            }

            return result.AsEnumerable();
        }

        public User Find(Guid uuid)
        {
            return Context.Users.FirstOrDefault(u => u.Uuid == uuid);
        }

        public User Find(AuthenticationType authenticationType, string userName)
        {
            // An empty user name is rejected too, and both cases throw ArgumentNullException.
            if (String.IsNullOrEmpty(userName)) {
                throw new ArgumentNullException(nameof(userName));
            }

            // The match on authentication type and user name comes from User.Operations, and the
            // method returns the first matching user, or null if none matches.
            return Context.Users.FirstOrDefault(
                User.Operations.GetFilterByLoginExpression(authenticationType, userName));
        }
    }
}
