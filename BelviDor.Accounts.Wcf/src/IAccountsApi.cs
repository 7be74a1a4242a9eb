/*
 * Declares the WCF web-HTTP routes for a tenant's users and groups, the caller's own profile and
 * password, and the validation and role lookups. Path values such as userUuid and groupUuid are
 * strings because UriTemplate path variables bind only to string parameters. The bulk deletes
 * instead take Guid arrays from the request body. Reads wrap their payload in Response, and writes
 * return void.
 */
using BelviDor.Accounts.Shared;
using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace BelviDor.Accounts.Wcf
{
    /// <summary>
    /// The web-HTTP contract of <see cref="AccountsApi"/>: routes and verbs of a tenant's users and groups.
    /// </summary>
    [ServiceContract]
    internal interface IAccountsApi
    {
        /// <summary>
        /// The route carries no paging or filter values, although the result is a PageModel;
        /// GetGroups follows the same pattern.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "users")]
        Response<PageModel<UserModel>> GetUsers();

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "users/{userUuid}")]
        Response<UserModel> GetUsersUserId(string userUuid);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "users")]
        void ProvisionAccounts(UserProvisionModel[] users);

        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "users/{userUuid}")]
        void DeleteUser(string userUuid);

        /// <summary>
        /// This shares the "users" path with GetUsers and ProvisionAccounts, and only the verb
        /// tells them apart. It differs from DeleteUser by having no UUID segment, taking the UUIDs
        /// from the body instead.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "users")]
        void DeleteUsers(Guid[] userUuids);

        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "users/{userUuid}/role")]
        void PutUsersRole(string userUuid, RoleModel roleModel);

        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "users/{userUuid}/permissions")]
        void PutUsersPermissions(string userUuid, PermissionsModel permissionModel);

        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "users/{userUuid}/profile")]
        void PutUserProfile(string userUuid, ProfileModel profile);

        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "users/{userUuid}/logins/{loginType}")]
        void DeleteLogin(string userUuid, string loginType);

        /// <summary>
        /// The login type jet is fixed in the path here, while DeleteLogin takes the login type as
        /// a segment. The new password is the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "users/{userUuid}/login/jet/password")]
        void UpdatePassword(string userUuid, string password);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "groups")]
        Response<PageModel<GroupModel>> GetGroups();

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "groups")]
        void PostGroups(GroupProvisionModel[] groups);

        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "groups/{groupUuid}")]
        void DeleteGroup(string groupUuid);

        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "groups")]
        void DeleteGroups(Guid[] groupUuids);

        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "groups/{groupUuid}/role")]
        void PutGroupRole(string groupUuid, RoleModel roleModel);

        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "groups/{groupUuid}/permissions")]
        void PutGroupPermissions(string groupUuid, PermissionsModel permissionModel);

        /// <summary>
        /// This uses the plural "logins" with no type segment, while UpdatePassword uses the
        /// singular "login/jet" path.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "users/{userUuid}/logins")]
        void PutLogin(string userUuid, LoginModel loginModel);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "my/profile")]
        Response<ProfileModel> GetMyProfile();

        /// <summary>
        /// No user UUID appears in this path, unlike UpdatePassword, so the route does not name the
        /// user whose password changes.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "my/login/jet/password")]
        void UserUpdatePassword(string password);

        /// <summary>
        /// Validate, validatelogin and getroles all use POST, so their request models travel in the
        /// body rather than in the URI.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "validate")]
        Response<UserValidationModel> ValidateJstUser(UserValidationRequestModel validationRequest);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "validatelogin")]
        Response<CredentialsValidationResponseModel> ValidateLogin(CredentialsValidationRequestModel credentials);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "getroles")]
        Response<UserRolesResponseModel> GetUserRoles(UserRolesRequestModel rolesRequest);
    }
}
