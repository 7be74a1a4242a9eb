/*
 * Declares group operations: listing groups as a page, provisioning and deleting groups for a
 * tenant, and updating one group's role or permissions.
 */
using BelviDor.Accounts.Shared;
using System;

namespace BelviDor.Accounts.Core
{
    public interface IGroupService
    {
        PageModel<GroupModel> GetGroups();
        void ProvisionGroups(Guid tenantUuid, GroupProvisionModel[] groupProvisionModels);
        void DeleteGroups(Guid tenantUuid, Guid[] groupUuids);
        void UpdateRole(Guid groupUuid, RoleModel roleModel);
        void UpdatePermissions(Guid groupUuid, PermissionsModel permissionModel);
    }
}
