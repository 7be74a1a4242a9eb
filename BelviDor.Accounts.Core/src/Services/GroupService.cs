/*
 * Application service for groups: it lists them as a single page of models and provisions,
 * deletes, re-roles and re-permissions them through domain objects loaded from the unit of work.
 * Each write loads its tenant or group and throws a not-found exception when it is absent. It then
 * mutates the domain object, publishes one domain event describing the change and calls
 * UnitOfWork.Complete after publishing. UpdatePermissions is the exception: it publishes and
 * completes only when TrySetCanCreateDataSources returns true.
 */
using System;
using System.Linq;
using BelviDor.Accounts.Core.DomainEvents;
using BelviDor.Accounts.Core.DomainModels;
using BelviDor.Accounts.Core.Exceptions;
using BelviDor.Accounts.Core.Mappings;
using BelviDor.Accounts.Core.UnitOfWork;
using BelviDor.Accounts.Shared;

namespace BelviDor.Accounts.Core.Services
{
    internal class GroupService : IGroupService
    {
        private IUnitOfWork UnitOfWork { get; }

        private IEventPublisher Publisher { get; }

        public GroupService(IUnitOfWork unitOfWork, IEventPublisher publisher)
        {
            if (unitOfWork == null)
            {
                throw new ArgumentNullException(nameof(unitOfWork));
            }
            if (publisher == null)
            {
                throw new ArgumentNullException(nameof(publisher));
            }

            UnitOfWork = unitOfWork;
            Publisher = publisher;
        }

        public PageModel<GroupModel> GetGroups()
        {
            var groups = UnitOfWork.GroupRepository.GetAll();
            var groupModels = groups.Select(g =>
            {
                var mapping = new GroupMapping(g);
                return mapping.Build();
            });

            // Everything is returned as page 0 with PageSize equal to the group count. The groups
            // sequence is enumerated by both Count and ToArray, and the mapping lambda runs only
            // during ToArray.
            return new PageModel<GroupModel>
            {
                Page = 0,
                PageSize = groups.Count(),
                Items = groupModels.ToArray()
            };
        }

        public void ProvisionGroups(Guid tenantUuid, GroupProvisionModel[] groupProvisionModels)
        {
            if (groupProvisionModels == null)
            {
                throw new ArgumentNullException(nameof(groupProvisionModels));
            }

            var tenant = UnitOfWork.TenantRepository.Find(tenantUuid);
            if (tenant == null)
            {
                throw new TenantNotFoundException(tenantUuid);
            }

            // One event collects the whole batch, so subscribers get a single publish per call.
            // Each Uuid comes from the group that ProvisionGroup returns.
            var domainEvent = new GroupsProvisionedEvent();
            // An empty array still publishes an event with no groups and completes the unit of
            // work.
            foreach (var groupModel in groupProvisionModels)
            {
                var group = tenant.ProvisionGroup(groupModel.Name, groupModel.IsAdmin);

                domainEvent.AddGroup(group.Uuid, groupModel.Name, groupModel.IsAdmin);
            }

            Publisher.Publish(domainEvent);

            UnitOfWork.Complete();
        }

        public void DeleteGroups(Guid tenantUuid, Guid[] groupUuids)
        {
            if (groupUuids == null)
            {
                throw new ArgumentNullException(nameof(groupUuids));
            }

            var tenant = UnitOfWork.TenantRepository.Find(tenantUuid);
            if (tenant == null)
            {
                throw new TenantNotFoundException(tenantUuid);
            }

            var domainEvent = new GroupsDeletedEvent();
            // Ids are deprovisioned and recorded in the order given. A repeated id reaches
            // DeprovisionGroup and the event more than once.
            foreach (var groupUuid in groupUuids)
            {
                tenant.DeprovisionGroup(groupUuid);
                domainEvent.AddGroup(groupUuid);
            }

            Publisher.Publish(domainEvent);

            UnitOfWork.Complete();
        }

        public void UpdateRole(Guid groupUuid, RoleModel roleModel)
        {
            if (roleModel == null)
            {
                throw new ArgumentNullException(nameof(roleModel));
            }

            var group = UnitOfWork.GroupRepository.Find(groupUuid);
            if (group == null)
            {
                throw new GroupNotFoundException(groupUuid);
            }

            group.UpdateAdminRole(roleModel.IsAdmin);

            // Unlike UpdatePermissions, the role event is published and saved even when the admin
            // flag already had the requested value.
            Publisher.Publish(new GroupRoleUpdatedEvent(groupUuid, roleModel.IsAdmin));
            UnitOfWork.Complete();
        }

        public void UpdatePermissions(Guid groupUuid, PermissionsModel permissionModel)
        {
            if (permissionModel == null)
            {
                throw new ArgumentNullException(nameof(permissionModel));
            }

            var group = UnitOfWork.GroupRepository.Find(groupUuid);
            if (group == null)
            {
                throw new GroupNotFoundException(groupUuid);
            }

            // When this returns false, nothing is published and Complete is not called, so the
            // call ends without saving.
            if (group.TrySetCanCreateDataSources(permissionModel.CanCreateDataSources))
            {
                var domainEvent = new GroupPermissionsUpdatedEvent(groupUuid, permissionModel.CanCreateDataSources);
                Publisher.Publish(domainEvent);
                UnitOfWork.Complete();
            }
        }
    }
}
