#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CloudPlatform.Licensing.API.Generated.V1 {

  #region Enums
  /// <summary>Types for the original organization.</summary>
  public enum OrganizationTypeDto {
    /// <summary>An external customer//</summary>
    [pbr::OriginalName("ORGANIZATION_TYPE_CUSTOMER")] OrganizationTypeCustomer = 0,
    /// <summary>A partner organization//</summary>
    [pbr::OriginalName("ORGANIZATION_TYPE_PARTNER")] OrganizationTypePartner = 1,
    /// <summary>An internal organization//</summary>
    [pbr::OriginalName("ORGANIZATION_TYPE_INTERNAL")] OrganizationTypeInternal = 2,
  }

  /// <summary>The fine-grained permissions that can be given to roles.</summary>
  public enum PermissionDto {
    /// <summary>Permissions for the user management functions//</summary>
    [pbr::OriginalName("PERMISSION_ADD_USER")] PermissionAddUser = 0,
    /// <summary>
    /// PermissionAddUser above holds 0, the proto3 default, so a permission field left unset
    /// deserializes as add-user rather than as no permission. The user-management members that
    /// follow run from 1 to 4 and then jump.
    /// </summary>
    [pbr::OriginalName("PERMISSION_EDIT_USER")] PermissionEditUser = 1,
    [pbr::OriginalName("PERMISSION_DELETE_USER")] PermissionDeleteUser = 2,
    [pbr::OriginalName("PERMISSION_DEACTIVATE_USER")] PermissionDeactivateUser = 3,
    [pbr::OriginalName("PERMISSION_REACTIVATE_USER")] PermissionReactivateUser = 4,
    /// <summary>
    /// Values 11 and 12 sit here by function, while 7 to 10 follow below them. Declaration order is
    /// for reading only, and reordering these lines changes nothing that is serialized.
    /// </summary>
    [pbr::OriginalName("PERMISSION_RESEND_INVITE_EMAIL")] PermissionResendInviteEmail = 11,
    [pbr::OriginalName("PERMISSION_IMPORT_USERS")] PermissionImportUsers = 12,
    [pbr::OriginalName("PERMISSION_BULK_USER_ACTIONS")] PermissionBulkUserActions = 7,
    [pbr::OriginalName("PERMISSION_VIEW_USERS")] PermissionViewUsers = 8,
    [pbr::OriginalName("PERMISSION_EDIT_USER_TYPE")] PermissionEditUserType = 9,
    [pbr::OriginalName("PERMISSION_ASSOCIATE_USER_WITH_ACCOUNT")] PermissionAssociateUserWithAccount = 10,
    /// <summary>
    /// The user-management group ends with 39, 41 and 43, which are interleaved with other groups'
    /// numbers. Changing any of these would make two binaries read the same integer as different
    /// permissions.
    /// </summary>
    [pbr::OriginalName("PERMISSION_INVITE_USER_TO_ACCOUNT")] PermissionInviteUserToAccount = 39,
    [pbr::OriginalName("PERMISSION_EXPORT_USERS_REPORT")] PermissionExportUsersReport = 41,
    [pbr::OriginalName("PERMISSION_SET_HOME_ORGANIZATION")] PermissionSetHomeOrganization = 43,
    /// <summary>Permissions for the license management functions//</summary>
    [pbr::OriginalName("PERMISSION_ASSIGN_LICENSE")] PermissionAssignLicense = 5,
    /// <summary>
    /// Assign and unassign license use 5 and 6, inside the range the user-management group starts
    /// with, so a number's range does not tell which group it belongs to.
    /// </summary>
    [pbr::OriginalName("PERMISSION_UNASSIGN_LICENSE")] PermissionUnassignLicense = 6,
    [pbr::OriginalName("PERMISSION_VIEW_LICENSE_SUMMARY")] PermissionViewLicenseSummary = 13,
    [pbr::OriginalName("PERMISSION_VIEW_LICENSE_USAGE_SUMMARY")] PermissionViewLicenseUsageSummary = 14,
    /// <summary>Permissions for the account management functions//</summary>
    [pbr::OriginalName("PERMISSION_VIEW_ACCOUNTS_LIST")] PermissionViewAccountsList = 15,
    /// <summary>
    /// No member has the value 16. A PermissionDto variable can still hold 16, since a C# enum
    /// accepts any int, but Enum.IsDefined and switch statements find no named member for it.
    /// </summary>
    [pbr::OriginalName("PERMISSION_MANAGE_ACCOUNT_LIST")] PermissionManageAccountList = 17,
    [pbr::OriginalName("PERMISSION_MANAGE_ACCOUNT_PRIVILEGES")] PermissionManageAccountPrivileges = 18,
    [pbr::OriginalName("PERMISSION_VIEW_ASSOCIATED_CUSTOMER_ACCOUNTS")] PermissionViewAssociatedCustomerAccounts = 19,
    [pbr::OriginalName("PERMISSION_VIEW_ALL_CUSTOMER_ACCOUNTS")] PermissionViewAllCustomerAccounts = 20,
    [pbr::OriginalName("PERMISSION_VIEW_ALL_INTERNAL_ACCOUNTS_AND_USERS")] PermissionViewAllInternalAccountsAndUsers = 21,
    [pbr::OriginalName("PERMISSION_VIEW_ALL_EXTERNAL_ACCOUNTS_AND_USERS")] PermissionViewAllExternalAccountsAndUsers = 22,
    /// <summary>
    /// Suspend and restore are separate values for external accounts (23, 24) and internal accounts
    /// (25, 26), giving four distinct permissions rather than one pair.
    /// </summary>
    [pbr::OriginalName("PERMISSION_SUSPEND_EXTERNAL_ACCOUNT")] PermissionSuspendExternalAccount = 23,
    [pbr::OriginalName("PERMISSION_RESTORE_EXTERNAL_ACCOUNT")] PermissionRestoreExternalAccount = 24,
    [pbr::OriginalName("PERMISSION_SUSPEND_INTERNAL_ACCOUNT")] PermissionSuspendInternalAccount = 25,
    [pbr::OriginalName("PERMISSION_RESTORE_INTERNAL_ACCOUNT")] PermissionRestoreInternalAccount = 26,
    [pbr::OriginalName("PERMISSION_ADD_FSSO_FUNCTIONALITY")] PermissionAddFssoFunctionality = 27,
    /// <summary>
    /// Edit and delete for FSSO take 44 and 45, far from add at 27.
    /// </summary>
    [pbr::OriginalName("PERMISSION_EDIT_FSSO_FUNCTIONALITY")] PermissionEditFssoFunctionality = 44,
    [pbr::OriginalName("PERMISSION_DELETE_FSSO_FUNCTIONALITY")] PermissionDeleteFssoFunctionality = 45,
    /// <summary>Permissions for the organization functions//</summary>
    [pbr::OriginalName("PERMISSION_VIEW_ORGANIZATIONS")] PermissionViewOrganizations = 46,
    /// <summary>
    /// The organization permissions run without gaps from 46 to 53.
    /// </summary>
    [pbr::OriginalName("PERMISSION_ADD_ORGANIZATION")] PermissionAddOrganization = 47,
    [pbr::OriginalName("PERMISSION_EDIT_ORGANIZATION")] PermissionEditOrganization = 48,
    [pbr::OriginalName("PERMISSION_DELETE_ORGANIZATION")] PermissionDeleteOrganization = 49,
    [pbr::OriginalName("PERMISSION_DEACTIVATE_ORGANIZATION")] PermissionDeactivateOrganization = 50,
    [pbr::OriginalName("PERMISSION_REACTIVATE_ORGANIZATION")] PermissionReactivateOrganization = 51,
    [pbr::OriginalName("PERMISSION_EDIT_ORGANIZATION_TYPE")] PermissionEditOrganizationType = 52,
    [pbr::OriginalName("PERMISSION_EDIT_ORGANIZATION_CONFIGURATION")] PermissionEditOrganizationConfiguration = 53,
    /// <summary>Permissions for the health status functions//</summary>
    [pbr::OriginalName("PERMISSION_VIEW_HEALTH_STATUS")] PermissionViewHealthStatus = 28,
    /// <summary>
    /// Get counts (54) and MFA configuration (55) are listed under health status, while their
    /// numbers sit next to the organization group's. Only the comment above them places them in
    /// that group.
    /// </summary>
    [pbr::OriginalName("PERMISSION_GET_COUNTS")] PermissionGetCounts = 54,
    [pbr::OriginalName("PERMISSION_EDIT_MFA_CONFIGURATION")] PermissionEditMfaConfiguration = 55,
    /// <summary>Permissions for super admin functions (actions beyond the normal global admin level)//</summary>
    [pbr::OriginalName("PERMISSION_MANAGE_PERMISSIONS")] PermissionManagePermissions = 29,
    /// <summary>
    /// Role permissions are split between 30, for creating user roles, and 57 to 63, for viewing,
    /// editing and deleting user and global roles.
    /// </summary>
    [pbr::OriginalName("PERMISSION_CREATE_USER_ROLES")] PermissionCreateUserRoles = 30,
    [pbr::OriginalName("PERMISSION_PULL_LOGS")] PermissionPullLogs = 31,
    [pbr::OriginalName("PERMISSION_PULL_ACCOUNT_ID_FROM_SALESFORCE")] PermissionPullAccountIdFromSalesforce = 32,
    [pbr::OriginalName("PERMISSION_CREATE_ORIGIN_USER")] PermissionCreateOriginUser = 33,
    [pbr::OriginalName("PERMISSION_SALESFORCE_MANAGEMENT")] PermissionSalesforceManagement = 34,
    /// <summary>
    /// Viewing permissions (56) has its own value, distinct from managing them at 29, so each must
    /// be granted on its own.
    /// </summary>
    [pbr::OriginalName("PERMISSION_VIEW_PERMISSIONS")] PermissionViewPermissions = 56,
    [pbr::OriginalName("PERMISSION_VIEW_USER_ROLES")] PermissionViewUserRoles = 57,
    [pbr::OriginalName("PERMISSION_EDIT_USER_ROLES")] PermissionEditUserRoles = 58,
    [pbr::OriginalName("PERMISSION_DELETE_USER_ROLES")] PermissionDeleteUserRoles = 59,
    [pbr::OriginalName("PERMISSION_VIEW_GLOBAL_ROLES")] PermissionViewGlobalRoles = 60,
    [pbr::OriginalName("PERMISSION_ADD_GLOBAL_ROLES")] PermissionAddGlobalRoles = 61,
    [pbr::OriginalName("PERMISSION_EDIT_GLOBAL_ROLES")] PermissionEditGlobalRoles = 62,
    [pbr::OriginalName("PERMISSION_DELETE_GLOBAL_ROLES")] PermissionDeleteGlobalRoles = 63,
    /// <summary>Permissions for product management functions//</summary>
    [pbr::OriginalName("PERMISSION_ADD_INTRODUCTORY_URL_FOR_PRODUCTS")] PermissionAddIntroductoryUrlForProducts = 35,
    /// <summary>
    /// Product management here (35, 36) is a separate pair from the view, add, edit and delete
    /// product permissions at 64 to 67, which are listed under regular users.
    /// </summary>
    [pbr::OriginalName("PERMISSION_EDIT_PRODUCT_INFORMATION")] PermissionEditProductInformation = 36,
    /// <summary>Permissions for regular users//</summary>
    [pbr::OriginalName("PERMISSION_SEE_PLATFORM_AND_PRODUCT_HEALTH_STATUS")] PermissionSeePlatformAndProductHealthStatus = 37,
    [pbr::OriginalName("PERMISSION_SELECT_ENVIRONMENT")] PermissionSelectEnvironment = 38,
    [pbr::OriginalName("PERMISSION_VIEW_PRODUCTS")] PermissionViewProducts = 64,
    [pbr::OriginalName("PERMISSION_ADD_PRODUCTS")] PermissionAddProducts = 65,
    [pbr::OriginalName("PERMISSION_EDIT_PRODUCTS")] PermissionEditProducts = 66,
    [pbr::OriginalName("PERMISSION_DELETE_PRODUCTS")] PermissionDeleteProducts = 67,
    /// <summary>Miscellaneous permissions//</summary>
    [pbr::OriginalName("PERMISSION_MANAGE_CONNECTIONS")] PermissionManageConnections = 40,
    /// <summary>
    /// Customer applications have both a manage permission (42) and separate view, add, edit and
    /// delete permissions (68 to 71). Within this enum, none of these values implies another.
    /// </summary>
    [pbr::OriginalName("PERMISSION_MANAGE_CUSTOMER_APPLICATIONS")] PermissionManageCustomerApplications = 42,
    [pbr::OriginalName("PERMISSION_VIEW_CUSTOMER_APPLICATIONS")] PermissionViewCustomerApplications = 68,
    [pbr::OriginalName("PERMISSION_ADD_CUSTOMER_APPLICATIONS")] PermissionAddCustomerApplications = 69,
    [pbr::OriginalName("PERMISSION_EDIT_CUSTOMER_APPLICATIONS")] PermissionEditCustomerApplications = 70,
    [pbr::OriginalName("PERMISSION_DELETE_CUSTOMER_APPLICATIONS")] PermissionDeleteCustomerApplications = 71,
  }

  /// <summary>
  /// Unlike the other enums here, ProductCategoryDto reserves 0 for an unspecified value, so an
  /// unset category field stays distinguishable from every real category.
  /// </summary>
  public enum ProductCategoryDto {
    [pbr::OriginalName("PRODUCT_CATEGORY_UNSPECIFIED")] ProductCategoryUnspecified = 0,
    [pbr::OriginalName("PRODUCT_CATEGORY_REPORTING")] ProductCategoryReporting = 1,
    [pbr::OriginalName("PRODUCT_CATEGORY_ANALYTICS")] ProductCategoryAnalytics = 2,
    [pbr::OriginalName("PRODUCT_CATEGORY_PLANNING")] ProductCategoryPlanning = 3,
    [pbr::OriginalName("PRODUCT_CATEGORY_TAX")] ProductCategoryTax = 4,
    [pbr::OriginalName("PRODUCT_CATEGORY_CONSOLIDATION")] ProductCategoryConsolidation = 5,
    [pbr::OriginalName("PRODUCT_CATEGORY_DATA_INTELLIGENCE")] ProductCategoryDataIntelligence = 6,
    [pbr::OriginalName("PRODUCT_CATEGORY_TREASURY")] ProductCategoryTreasury = 7,
  }

  /// <summary>Sign-in methods for a user.</summary>
  public enum SignInMethodDto {
    /// <summary>A user with local login.//</summary>
    [pbr::OriginalName("SIGNIN_METHOD_LOCAL")] SigninMethodLocal = 0,
    /// <summary>A user with federation login.//</summary>
    [pbr::OriginalName("SIGNIN_METHOD_FEDERATED")] SigninMethodFederated = 1,
  }

  /// <summary>Membership types for Users.</summary>
  public enum UserMembershipTypesDto {
    /// <summary>
    /// UserMembershipTypeLocal is 0, so a user whose membership field is unset reads as a local
    /// member.
    /// </summary>
    [pbr::OriginalName("USER_MEMBERSHIP_TYPE_LOCAL")] UserMembershipTypeLocal = 0,
    [pbr::OriginalName("USER_MEMBERSHIP_TYPE_GUEST")] UserMembershipTypeGuest = 1,
    [pbr::OriginalName("USER_MEMBERSHIP_TYPE_PARTNER")] UserMembershipTypePartner = 2,
    [pbr::OriginalName("USER_MEMBERSHIP_TYPE_INTERNAL")] UserMembershipTypeInternal = 3,
  }

  /// <summary>Static status types for User.</summary>
  public enum UserStatusDto {
    /// <summary>User is still in registration and has not signed in.//</summary>
    [pbr::OriginalName("USER_STATUS_PENDING")] UserStatusPending = 0,
    /// <summary>User is an active member of a the organization.//</summary>
    [pbr::OriginalName("USER_STATUS_ACTIVE")] UserStatusActive = 1,
    /// <summary>User has de-activated his/her account temporarily.//</summary>
    [pbr::OriginalName("USER_STATUS_DEACTIVATED")] UserStatusDeactivated = 2,
  }

  /// <summary>Types of Users.</summary>
  public enum UserTypesDto {
    /// <summary>
    /// UserTypeClient is 0, and it is what an unset user-type field deserializes to.
    /// </summary>
    [pbr::OriginalName("USER_TYPE_CLIENT")] UserTypeClient = 0,
    [pbr::OriginalName("USER_TYPE_SYSTEM")] UserTypeSystem = 1,
    [pbr::OriginalName("USER_TYPE_INTERNAL")] UserTypeInternal = 2,
    [pbr::OriginalName("USER_TYPE_PARTNER")] UserTypePartner = 3,
  }

  #endregion

}

#endregion Designer generated code
