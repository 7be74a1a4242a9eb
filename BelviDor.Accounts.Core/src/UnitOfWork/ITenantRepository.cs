/*
 * Looks up a tenant by uuid and adds new tenants.
 */
using BelviDor.Accounts.Core.DomainModels;
using System;

namespace BelviDor.Accounts.Core.UnitOfWork
{
    public interface ITenantRepository
    {
        Tenant Find(Guid uuid);

        void Add(Tenant tenant);
    }
}
