/*
 * Stands in for the accounts database by serving one in-memory Tenant through all of the
 * repository interfaces, the unit of work and the event publisher at once. Every lookup filters
 * the tenant's user or group collection directly, so a change a service makes is seen by the next
 * query. Complete saves nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelviDor.Accounts.Core;
using BelviDor.Accounts.Core.DomainModels;
using BelviDor.Accounts.Core.UnitOfWork;

namespace Backend.Tests.BelviDor
{
    /// <summary>
    /// One tenant held in memory in place of the accounts database, for the domain services.
    /// </summary>
    internal sealed class InMemoryAccounts : IUnitOfWork, ITenantRepository, IUserRepository, IGroupRepository, IEventPublisher
    {
        /// <summary>
        /// Gets a new random uuid for each store; ITenantRepository.Find returns null for any other
        /// uuid.
        /// </summary>
        public Tenant Tenant { get; } = new Tenant(Guid.NewGuid());

        /// <summary>
        /// Each published event is appended in order, for tests to inspect.
        /// </summary>
        public List<object> Events { get; } = new List<object>();

        public ITenantRepository TenantRepository => this;
        public IUserRepository UserRepository => this;
        public IGroupRepository GroupRepository => this;

        public void Complete() { }
        public void Dispose() { }
        public void Publish<TEvent>(TEvent eventToPublish) => Events.Add(eventToPublish);

        Tenant ITenantRepository.Find(Guid uuid) => uuid == Tenant.Uuid ? Tenant : null;
        /// <summary>
        /// Only the one built-in tenant exists, so adding another throws.
        /// </summary>
        void ITenantRepository.Add(Tenant tenant) => throw new NotSupportedException();

        /// <summary>
        /// Group users are left out unless includeGroupUsers is true.
        /// </summary>
        IEnumerable<User> IUserRepository.GetAll(bool includeGroupUsers) => Tenant.UserCollection.Where(u => includeGroupUsers || !u.IsGroupUser);
        User IUserRepository.Find(Guid uuid) => Tenant.UserCollection.FirstOrDefault(u => u.Uuid == uuid);
        /// <summary>
        /// AsQueryable lets the same filter expression the domain builds for a repository query run
        /// over the in-memory list.
        /// </summary>
        User IUserRepository.Find(AuthenticationType type, string userName) =>
            Tenant.UserCollection.AsQueryable().FirstOrDefault(User.Operations.GetFilterByLoginExpression(type, userName));

        IEnumerable<Group> IGroupRepository.GetAll() => Tenant.GroupCollection;
        Group IGroupRepository.Find(Guid uuid) => Tenant.GroupCollection.FirstOrDefault(g => g.Uuid == uuid);
        IEnumerable<Group> IGroupRepository.FindAll(IEnumerable<Guid> uuids) => Tenant.GroupCollection.Where(g => uuids.Contains(g.Uuid));
        /// <summary>
        /// Group names match regardless of case.
        /// </summary>
        IEnumerable<Group> IGroupRepository.FindByNames(IEnumerable<string> names) => Tenant.GroupCollection.Where(g => names.Contains(g.Name, StringComparer.OrdinalIgnoreCase));
    }
}
