/*
 * Exposes account and group administration, self-service profile and password calls, and
 * credential and role checks as service operations. Each operation checks its raw arguments and
 * then hands off to IUserService or IGroupService. Every operation carries a PrincipalPermission
 * demand on Thread.CurrentPrincipal, so a caller without the named role gets a SecurityException
 * before the body runs. Ids arrive as strings and are parsed to Guid here, while the tenant and
 * acting user for provisioning and deletion come from the current principal. Results that return
 * data are wrapped in Response<T>, and disposal releases the user service.
 */
using BelviDor.Accounts.Core;
using BelviDor.Accounts.Core.Exceptions;
using BelviDor.Accounts.Shared;
using GartaDex.Identity;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Permissions;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading;

namespace BelviDor.Accounts.Wcf
{
    internal class AccountsApi : IAccountsApi, IDisposable
    {
        /// <summary>
        /// Set by the first Dispose call, so later calls do nothing.
        /// </summary>
        private bool disposed;

        private IUserService UserService { get; }

        private IGroupService GroupService { get; }

        /// <summary>
        /// The cast runs on every read and throws InvalidCastException if the thread's principal is
        /// not a JetPrincipal. It supplies TenantUuid and UserUuid, which scope provisioning,
        /// deletion and self-service calls to the caller.
        /// </summary>
        private JetPrincipal CurrentPrincipal => (JetPrincipal)Thread.CurrentPrincipal;

        /// <summary>
        /// Both services are required. Null is rejected here, so no operation checks them again.
        /// </summary>
        public AccountsApi(IUserService userService, IGroupService groupService)
        {
            this.UserService = userService ?? throw new ArgumentNullException(nameof(userService));
            this.GroupService = groupService ?? throw new ArgumentNullException(nameof(groupService));
        }

        /// <summary>
        /// Returns the service's page unchanged inside Data. No paging arguments are accepted here.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "admin")]
        public Response<PageModel<UserModel>> GetUsers()
        {
            return new Response<PageModel<UserModel>>
            {
                Data = this.UserService.GetUsers()
            };
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "admin")]
        public Response<UserModel> GetUsersUserId(string userUuid)
        {
            // Guid.TryParse returns false for null, empty or malformed text such as "abc", which
            // becomes an ArgumentException. Well-formed text such as
            // "3f2504e0-4f89-11d3-9a0c-0305e82c3301" is parsed and passed on.
            if (!Guid.TryParse(userUuid, out var validatedUserUuid))
            {
                throw new ArgumentException("invalid format");
            }

            return new Response<UserModel>
            {
                Data = this.UserService.GetUser(validatedUserUuid)
            };
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "admin")]
        public void ProvisionAccounts(UserProvisionModel[] users)
        {
            // Only null is rejected. An empty array is passed to the service as is.
            if (users == null)
            {
                throw new ArgumentNullException(nameof(users));
            }

            // The tenant comes from the caller's principal, not from the provisioned models.
            this.UserService.ProvisionAccounts(CurrentPrincipal.TenantUuid, users);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "admin")]
        public void DeleteUser(string userUuid)
        {
            if (!Guid.TryParse(userUuid, out var validatedUserUuid))
            {
                throw new ArgumentException("invalid format");
            }

            // The single id is wrapped in a one-element array so deletion goes through the same
            // bulk deprovisioning call as DeleteUsers. The caller's own UserUuid is passed along
            // with the tenant.
            this.UserService.DeprovisionAccounts(CurrentPrincipal.TenantUuid, CurrentPrincipal.UserUuid, new[] { validatedUserUuid });
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "admin")]
        public void DeleteUsers(Guid[] userUuids)
        {
            // The ids are already typed as Guid, so only the null array is checked and no parsing
            // happens.
            if (userUuids == null)
            {
                throw new ArgumentNullException(nameof(userUuids));
            }

            this.UserService.DeprovisionAccounts(CurrentPrincipal.TenantUuid, CurrentPrincipal.UserUuid, userUuids);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "admin")]
        public void PutUsersRole(string userUuid, RoleModel roleModel)
        {
            // The id is parsed before the body is checked. If both the id is malformed and the
            // role is null, the id error is the one reported.
            if (!Guid.TryParse(userUuid, out var validatedUserUuid))
            {
                throw new ArgumentException("invalid format");
            }

            if (roleModel == null)
            {
                throw new ArgumentNullException(nameof(roleModel));
            }

            this.UserService.UpdateUserRole(validatedUserUuid, roleModel);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "admin")]
        public void PutUsersPermissions(string userUuid, PermissionsModel permissionModel)
        {
            if (!Guid.TryParse(userUuid, out var validatedUserUuid))
            {
                throw new ArgumentException("invalid format");
            }

            if (permissionModel == null)
            {
                throw new ArgumentNullException(nameof(permissionModel));
            }

            this.UserService.UpdatePermissions(validatedUserUuid, permissionModel);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "admin")]
        public void PutUserProfile(string userUuid, ProfileModel profile)
        {
            if (!Guid.TryParse(userUuid, out var validatedUserUuid))
            {
                throw new ArgumentException("invalid format");
            }

            if (profile == null)
            {
                throw new ArgumentNullException(nameof(profile));
            }

            this.UserService.UpdateUserProfile(validatedUserUuid, profile);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "admin")]
        public void DeleteLogin(string userUuid, string loginType)
        {
            if (!Guid.TryParse(userUuid, out var validatedUserUuid))
            {
                throw new ArgumentException("invalid format");
            }

            // Enum.TryParse without ignoreCase matches member names case-sensitively and also
            // accepts numeric text. Any value it rejects raises InvalidLoginTypeException with the
            // raw string.
            if (!Enum.TryParse(loginType, out Core.DomainModels.AuthenticationType loginTypeEnum))
            {
                throw new InvalidLoginTypeException(loginType);
            }

            this.UserService.DeleteLogin(validatedUserUuid, loginTypeEnum);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "admin")]
        public void UpdatePassword(string userUuid, string password)
        {
            if (!Guid.TryParse(userUuid, out var validatedUserUuid))
            {
                throw new ArgumentException("invalid format");
            }

            // Null, empty or whitespace-only passwords are refused before the service is called.
            // Any further password rules belong to UpdatePassword.
            if (string.IsNullOrWhiteSpace(password))
            {
                throw new InvalidPasswordFormatException();
            }

            this.UserService.UpdatePassword(validatedUserUuid, password);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "admin")]
        public Response<PageModel<GroupModel>> GetGroups()
        {
            // Returns the service's page of groups as is, the same way as GetUsers.
            return new Response<PageModel<GroupModel>>
            {
                Data = this.GroupService.GetGroups()
            };
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "admin")]
        public void PostGroups(GroupProvisionModel[] groups)
        {
            if (groups == null)
            {
                throw new ArgumentNullException(nameof(groups));
            }

            // Groups are provisioned into the caller's tenant, taken from the principal.
            this.GroupService.ProvisionGroups(CurrentPrincipal.TenantUuid, groups);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "admin")]
        public void DeleteGroup(string groupUuid)
        {
            if (!Guid.TryParse(groupUuid, out var validatedGroupUuid))
            {
                throw new ArgumentException("invalid format");
            }

            // Wraps the parsed id in a one-element array so DeleteGroups is the single deletion
            // path, scoped to the caller's tenant.
            this.GroupService.DeleteGroups(CurrentPrincipal.TenantUuid, new[] { validatedGroupUuid });
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "admin")]
        public void DeleteGroups(Guid[] groupUuids)
        {
            if (groupUuids == null)
            {
                throw new ArgumentNullException(nameof(groupUuids));
            }

            this.GroupService.DeleteGroups(CurrentPrincipal.TenantUuid, groupUuids);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "admin")]
        public void PutGroupRole(string groupUuid, RoleModel roleModel)
        {
            // These group operations differ from the user ones in two ways. Null or empty ids
            // raise ArgumentNullException, and the model is checked before parsing. So only
            // non-empty malformed text, such as "xyz", reaches the "invalid format" error.
            if (string.IsNullOrEmpty(groupUuid))
            {
                throw new ArgumentNullException(nameof(groupUuid));
            }

            if (roleModel == null)
            {
                throw new ArgumentNullException(nameof(roleModel));
            }

            if (!Guid.TryParse(groupUuid, out var validateGroupUuid))
            {
                throw new ArgumentException("invalid format");
            }

            this.GroupService.UpdateRole(validateGroupUuid, roleModel);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "admin")]
        public void PutGroupPermissions(string groupUuid, PermissionsModel permissionModel)
        {
            // Same order as PutGroupRole: the empty id comes first, then the null model, then the
            // Guid parse.
            if (string.IsNullOrEmpty(groupUuid))
            {
                throw new ArgumentNullException(nameof(groupUuid));
            }

            if (permissionModel == null)
            {
                throw new ArgumentNullException(nameof(permissionModel));
            }

            if (!Guid.TryParse(groupUuid, out var validateGroupUuid))
            {
                throw new ArgumentException("invalid format");
            }

            this.GroupService.UpdatePermissions(validateGroupUuid, permissionModel);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "admin")]
        public void PutLogin(string userUuid, LoginModel loginModel)
        {
            // Only the id is validated here.
            if (!Guid.TryParse(userUuid, out var validateUserUuid))
            {
                throw new ArgumentException("invalid format");
            }

            // loginModel is passed to UpsertUserLogin exactly as received.
            this.UserService.UpsertUserLogin(validateUserUuid, loginModel);
        }

        /// <summary>
        /// Open to the "user" role. The profile read is keyed by the caller's own UserUuid from the
        /// principal, so no id is taken from the request.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "user")]
        public Response<ProfileModel> GetMyProfile()
        {
            return new Response<ProfileModel>
            {
                Data = this.UserService.GetUserProfile(CurrentPrincipal.UserUuid)
            };
        }

        /// <summary>
        /// Self-service counterpart of UpdatePassword. The whitespace check is the same, but the
        /// target is always the calling user.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "user")]
        public void UserUpdatePassword(string password)
        {
            if (string.IsNullOrWhiteSpace(password))
            {
                throw new InvalidPasswordFormatException();
            }

            this.UserService.UpdatePassword(CurrentPrincipal.UserUuid, password);
        }

        /// <summary>
        /// Requires the "idsrv_to_service" role. The tenant is read from the request model instead
        /// of the principal, and the whole request is passed along with it.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "idsrv_to_service")]
        public Response<UserValidationModel> ValidateJstUser(UserValidationRequestModel validationRequest)
        {
            if (validationRequest == null)
            {
                throw new ArgumentNullException(nameof(validationRequest));
            }

            return new Response<UserValidationModel>
            {
                Data = this.UserService.ValidateJstUser(validationRequest.TenantUuid, validationRequest)
            };
        }

        /// <summary>
        /// Only the null request is rejected. All credential checks happen in ValidateLogin on the
        /// service.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "idsrv_to_service")]
        public Response<CredentialsValidationResponseModel> ValidateLogin(CredentialsValidationRequestModel credentials)
        {
            if (credentials == null)
            {
                throw new ArgumentNullException(nameof(credentials));
            }

            return new Response<CredentialsValidationResponseModel>
            {
                Data = this.UserService.ValidateLogin(credentials)
            };
        }

        /// <summary>
        /// Like ValidateJstUser, the tenant comes from the request model, and the model itself is
        /// also passed to the service.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "idsrv_to_service")]
        public Response<UserRolesResponseModel> GetUserRoles(UserRolesRequestModel rolesRequest)
        {
            if (rolesRequest == null)
            {
                throw new ArgumentNullException(nameof(rolesRequest));
            }

            return new Response<UserRolesResponseModel>
            {
                Data = this.UserService.GetUserRoles(rolesRequest.TenantUuid, rolesRequest)
            };
        }

        /// <summary>
        /// Only the disposing path releases anything. UserService is cast to IDisposable and
        /// disposed, and the cast throws InvalidCastException if the service does not implement it.
        /// GroupService is not disposed here. The flag is set even when disposing is false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    ((IDisposable)this.UserService).Dispose();
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// Calls the core method with disposing true. This class declares no finalizer and does not
        /// call GC.SuppressFinalize.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }
    }
}
