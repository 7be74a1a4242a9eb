/*
 * Declares the user operations of the accounts service. These cover provisioning and
 * deprovisioning accounts per tenant and reading or updating users, roles, profiles and
 * permissions. They also cover managing logins per authentication type, validating credentials and
 * setting passwords.
 */
using System;
using BelviDor.Accounts.Core.DomainModels;
using BelviDor.Accounts.Shared;

namespace BelviDor.Accounts.Core
{
    /// <summary>
    /// Because the interface extends IDisposable, whoever holds an instance is responsible for
    /// disposing it.
    /// </summary>
    public interface IUserService : IDisposable
    {
        void ProvisionAccounts(Guid tenantUuid, UserProvisionModel[] userProvisionModels);
        UserValidationModel ValidateJstUser(Guid tenantUuid, UserValidationRequestModel validationRequest);
        UserRolesResponseModel GetUserRoles(Guid tenantUuid, UserRolesRequestModel rolesRequest);
        UserModel GetUser(Guid uuid);
        PageModel<UserModel> GetUsers();
        void UpdateUserRole(Guid uuid, RoleModel roleModel);
        /// <summary>
        /// Takes the acting user's uuid alongside the tenant and the uuids of the accounts to
        /// remove.
        /// </summary>
        void DeprovisionAccounts(Guid tenantUuid, Guid currentUserUuid, Guid[] uuids);
        ProfileModel GetUserProfile(Guid uuid);
        void UpdateUserProfile(Guid uuid, ProfileModel profile);
        void UpsertUserLogin(Guid uuid, LoginModel login);
        void DeleteLogin(Guid userUuid, AuthenticationType loginType);
        void UpdatePermissions(Guid uuid, PermissionsModel permissionModel);
        CredentialsValidationResponseModel ValidateLogin(CredentialsValidationRequestModel credentials);
        void UpdatePassword(Guid userUuid, string password);
    }
}
