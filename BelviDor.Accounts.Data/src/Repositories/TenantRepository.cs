/*
 * Looks tenants up by Uuid and stages new ones in the shared context. Add only marks a tenant for
 * insertion; nothing reaches the database until the context is saved, for example by the unit of
 * work's Complete.
 */
using System;
using System.Linq;
using BelviDor.Accounts.Core.DomainModels;
using BelviDor.Accounts.Core.UnitOfWork;


namespace BelviDor.Accounts.Data.Repositories
{
    internal class TenantRepository : ITenantRepository
    {
        private AccountsContext Context { get; }

        public TenantRepository(AccountsContext context)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public Tenant Find(Guid uuid)
        {
            return Context.Tenants
                .FirstOrDefault(t => t.Uuid == uuid);
        }

        public void Add(Tenant tenant)
        {
            if (tenant == null) {
                throw new ArgumentNullException(nameof(tenant));
            }
            Context.Tenants.Add(tenant);
        }
    }
}
