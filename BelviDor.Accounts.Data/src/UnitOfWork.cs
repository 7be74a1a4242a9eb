/*
 * Builds all three repositories on one AccountsContext so that they share a single change tracker.
 * Complete saves everything staged through them in one SaveChanges call. Dispose disposes that
 * context, after which the repositories and any unenumerated query results they returned can no
 * longer be used.
 */
using System;
using BelviDor.Accounts.Core.UnitOfWork;
using BelviDor.Accounts.Data.Repositories;


namespace BelviDor.Accounts.Data
{
    public class UnitOfWork : IUnitOfWork, IDisposable
    {
        public IUserRepository UserRepository { get; private set; }
        public IGroupRepository GroupRepository { get; private set; }
        public ITenantRepository TenantRepository { get; private set; }

        private AccountsContext Context { get; set; }

        public UnitOfWork(AccountsContext context)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
            UserRepository = new UserRepository(context);
            GroupRepository = new GroupRepository(context);
            TenantRepository = new TenantRepository(context);
        }

        public void Complete()
        {
            Context.SaveChanges();
        }

        public void Dispose()
        {
            Context.Dispose();
        }
    }
}
