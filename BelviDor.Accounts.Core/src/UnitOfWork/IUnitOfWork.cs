/*
 * Bundles the tenant, user and group repositories in one disposable unit, which callers finish by
 * calling Complete.
 */
using System;

namespace BelviDor.Accounts.Core.UnitOfWork
{
    public interface IUnitOfWork : IDisposable
    {
        ITenantRepository TenantRepository { get; }
        IUserRepository UserRepository { get; }
        IGroupRepository GroupRepository { get; }
        void Complete();
    }
}
