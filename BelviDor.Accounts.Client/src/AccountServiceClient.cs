using System;
using System.Threading.Tasks;
using BelviDor.Accounts.Client.ErrorInterfaces;
using BelviDor.Accounts.Shared;
using BelviDor.Shared.Client;

namespace BelviDor.Accounts.Client
{
	/// <summary>
	/// Represents a Client for the Account Service.
	/// </summary>
	public class AccountServiceClient : ServiceClientBase
	{
		/// <summary>
		///		Initializes a new instance of the client.
		/// </summary>
		public AccountServiceClient(IHttpClient client, IWebQueryProvider webQueryProvider)
			: base(client, webQueryProvider, new ErrorLocalizer())
		{
		}

		/// <summary>
		/// Gets the users for the current tenant.
		/// </summary>
		/// <param name="errorConfiguration">An delegate to configure the error handler for this operation.</param>
		/// <returns>List of users.</returns>
		public virtual PageModel<UserModel> GetUsers(Action<IGetUsersErrors> errorConfiguration = null)
		{
			// Each call gets its own handler, so callbacks set for one operation never carry over
			// to another.
			var errorHandler = new AccountServiceErrorHandler();
			if (errorConfiguration != null)
			{
				// The callbacks are set before the request is built and run, because the handler
				// is only read while the call executes.
				errorConfiguration(errorHandler);
			}

			var query = WebQueryProvider.Get<Response<PageModel<UserModel>>>("users");

			var response = Execute(query, errorHandler);

			// The result is null when Execute returns no response.
			return response?.Data;
		}

		/// <summary>
		/// Gets the platform generated and validated users for the current tenant.
		/// </summary>
		/// <param name="validationRequest">Validation Request.</param>
		/// <param name="errorConfiguration">An delegate to configure the error handler for this operation.</param>
		/// <returns>Platform Users Count.</returns>
		public virtual async Task<int> GetPlatformUsersCount(UserValidationRequestModel validationRequest, Action<IValidateJstUserErrors> errorConfiguration = null)
		{
			var errorHandler = new AccountServiceErrorHandler();

			// If no configuration is given, every callback stays null, and the handler then
			// reports each known error as unhandled.
			errorConfiguration?.Invoke(errorHandler);

			// The request is sent as a POST with no null check here, so a null request goes to the
			// service as-is.
			var query = WebQueryProvider.Post<Response<int>>("getplatformuserscount", validationRequest);

			Response<int> result = await this.ExecuteAsync(query, errorHandler);

			// Like the other reads, this checks the response for null, so a null
			// response returns zero.
			return result?.Data ?? 0;
		}

		/// <summary>
		/// Gets details about a specific user.
		/// </summary>
		/// <param name="userUuid">The UUID of the user to retrieve.</param>
		/// <param name="errorConfiguration">An delegate to configure the error handler for this operation.</param>
		/// <returns>User details.</returns>
		public virtual async Task<UserModel> GetUser(string userUuid, Action<IGetUserErrors> errorConfiguration = null)
		{
			var errorHandler = new AccountServiceErrorHandler();

			errorConfiguration?.Invoke(errorHandler);

			// The UUID is joined to the path as given, with no null or empty check, so an empty
			// value asks for "users/".
			var query = WebQueryProvider.Get<Response<UserModel>>("users/" + userUuid);

			var response = await ExecuteAsync(query, errorHandler);

			return response?.Data;
		}

		/// <summary>
		/// Provisions a user account.
		/// </summary>
		/// <param name="userProvisionModels">List of user accounts.</param>
		/// <param name="errorConfiguration">An delegate to configure the error handler for this operation.</param>
		public virtual void ProvisionAccounts(UserProvisionModel[] userProvisionModels, Action<IProvisionAccountErrors> errorConfiguration = null)
		{
			// A null array fails here, before any handler is built or request is sent.
			if (userProvisionModels == null)
			{
				throw new ArgumentNullException(nameof(userProvisionModels));
			}

			// An empty array is refused on the client side, so the service never receives an empty
			// provisioning batch.
			if (userProvisionModels.Length == 0)
			{
				throw new InvalidOperationException("You must provision at least one account.");
			}

			var errorHandler = new AccountServiceErrorHandler();
			if (errorConfiguration != null)
			{
				errorConfiguration(errorHandler);
			}

			var query = WebQueryProvider.Post("users", userProvisionModels);

			Execute(query, errorHandler);
		}

		/// <summary>
		/// Provisions a user account.
		/// </summary>
		/// <param name="data">ParametersModel that reads list of user accounts.</param>
		/// <param name="errorConfiguration">An delegate to configure the error handler for this operation.</param>
		public virtual void ProvisionTenantAccounts(ParametersModel data, Action<IProvisionAccountErrors> errorConfiguration = null)
		{
			// This reads data.Users without checking data first, so a null data throws
			// NullReferenceException, not ArgumentNullException.
			if (data.Users == null)
			{
				// nameof(data.Users) gives just "Users" as the parameter name.
				throw new ArgumentNullException(nameof(data.Users));
			}

			if (data.Users.Length == 0)
			{
				throw new InvalidOperationException("You must provision at least one account.");
			}

			var errorHandler = new AccountServiceErrorHandler();
			if (errorConfiguration != null)
			{
				errorConfiguration(errorHandler);
			}

			// The whole ParametersModel is posted, not only its Users array.
			var query = WebQueryProvider.Post("tenantusers", data);

			Execute(query, errorHandler);
		}

		/// <summary>
		/// Updates user accounts.
		/// </summary>
		/// <param name="data">ParametersModel that reads list of user accounts.</param>
		/// <param name="errorConfiguration">An delegate to configure the error handler for this operation.</param>
		public virtual void UpdateUsers(ParametersModel data, Action<IProvisionAccountErrors> errorConfiguration = null)
		{
			if (data.Users == null) throw new ArgumentNullException(nameof(data.Users));

			// An empty list throws ArgumentNullException, with the message text passed as the
			// parameter name, unlike the InvalidOperationException used by the provisioning
			// methods.
			if (data.Users.Length == 0) throw new ArgumentNullException("Please specify at least one user.");

			var errorHandler = new AccountServiceErrorHandler();

			if (errorConfiguration != null) errorConfiguration(errorHandler);

			var query = WebQueryProvider.Put("users/update", data);

			Execute(query, errorHandler);
		}

		/// <summary>
		/// Deletes a specified user.
		/// </summary>
		/// <param name="userUuid">The users UUID.</param>
		/// <param name="errorConfiguration">An delegate to configure the error handler for this operation.</param>
		public virtual void DeleteUser(string userUuid, Action<IDeleteUserErrors> errorConfiguration = null)
		{
			// Both null and empty UUIDs are refused, so the DELETE never reaches the bare "users"
			// path, which deletes in bulk.
			if (string.IsNullOrEmpty(userUuid))
			{
				throw new ArgumentNullException(nameof(userUuid));
			}

			var errorHandler = new AccountServiceErrorHandler();
			if (errorConfiguration != null)
			{
				errorConfiguration(errorHandler);
			}

			var query = WebQueryProvider.Delete("users/" + userUuid);

			Execute(query, errorHandler);
		}

		/// <summary>
		/// Deletes a list of users.
		/// </summary>
		/// <param name="userUuids">The users UUID.</param>
		/// <param name="errorConfiguration">An delegate to configure the error handler for this operation.</param>
		public virtual void DeleteUsers(Guid[] userUuids, Action<IDeleteUsersErrors> errorConfiguration = null)
		{
			// Only null is refused; an empty array is still sent to the service.
			if (userUuids == null)
			{
				throw new ArgumentNullException(nameof(userUuids));
			}

			var errorHandler = new AccountServiceErrorHandler();
			if (errorConfiguration != null)
			{
				errorConfiguration(errorHandler);
			}

			// The UUIDs go with the DELETE on the collection path, not one request per user.
			var query = WebQueryProvider.Delete("users", userUuids);

			Execute(query, errorHandler);
		}

		/// <summary>
		/// Gets the list of groups for the current tenant.
		/// </summary>
		/// <param name="errorConfiguration">An delegate to configure the error handler for this operation.</param>
		/// <returns>List of users.</returns>
		public virtual PageModel<GroupModel> GetGroups(Action<IGetGroupsErrors> errorConfiguration = null)
		{
			var errorHandler = new AccountServiceErrorHandler();
			if (errorConfiguration != null)
			{
				errorConfiguration(errorHandler);
			}

			var query = WebQueryProvider.Get<Response<PageModel<GroupModel>>>("groups");

			var response = Execute(query, errorHandler);

			return response?.Data;
		}

		/// <summary>
		/// Provisions a group on a tenant.
		/// </summary>
		/// <param name="groups">A list of groups to provision.</param>
		/// <param name="errorConfiguration">An delegate to configure the error handler for this operation.</param>
		public virtual void ProvisionGroups(GroupProvisionModel[] groups, Action<IProvisionGroupsErrors> errorConfiguration = null)
		{
			// Only null is refused; an empty array is still posted.
			if (groups == null)
			{
				throw new ArgumentNullException(nameof(groups));
			}

			var errorHandler = new AccountServiceErrorHandler();
			if (errorConfiguration != null)
			{
				errorConfiguration(errorHandler);
			}

			var query = WebQueryProvider.Post("groups", groups);

			Execute(query, errorHandler);
		}

		/// <summary>
		/// Updates the role for a specific group.
		/// </summary>
		/// <param name="groupUuid">The group to update.</param>
		/// <param name="roleModel">Localized and Role Name and value.</param>
		/// <param name="errorConfiguration">An delegate to configure the error handler for this operation.</param>
		public virtual void UpdateGroupRole(Guid groupUuid, RoleModel roleModel, Action<IUpdateGroupRoleErrors> errorConfiguration = null)
		{
			// Guid.Empty is refused because it would still form a valid-looking path. The
			// parameter name is passed as the exception message.
			if (groupUuid == Guid.Empty)
			{
				throw new ArgumentException(nameof(groupUuid));
			}

			if (roleModel == null)
			{
				throw new ArgumentNullException(nameof(roleModel));
			}

			var errorHandler = new AccountServiceErrorHandler();
			if (errorConfiguration != null)
			{
				errorConfiguration(errorHandler);
			}

			// The Guid is formatted into the path with its default "D" form, for example
			// 00000000-0000-0000-0000-000000000001.
			var query = WebQueryProvider.Put($"groups/{groupUuid}/role", roleModel);

			Execute(query, errorHandler);
		}

		/// <summary>
		/// Updates the email address for a specific group.
		/// </summary>
		/// <param name="groupUuid">The group to update.</param>
		/// <param name="emailAddress">The new email to assign to the group.</param>
		/// <param name="errorConfiguration">An delegate to configure the error handler for this operation.</param>
		public virtual void UpdateGroupEmail(Guid groupUuid, string emailAddress, Action<IUpdateGroupEmailErrors> errorConfiguration = null)
		{
			if (groupUuid == Guid.Empty)
			{
				throw new ArgumentException(nameof(groupUuid));
			}

			// An empty address is refused along with null, and both throw ArgumentNullException.
			if (string.IsNullOrEmpty(emailAddress))
			{
				throw new ArgumentNullException(nameof(emailAddress));
			}

			var errorHandler = new AccountServiceErrorHandler();
			if (errorConfiguration != null)
			{
				errorConfiguration(errorHandler);
			}

			// The raw address string is the body of the PUT.
			var query = WebQueryProvider.Put($"groups/{groupUuid}/emailAddress", emailAddress);

			Execute(query, errorHandler);
		}

		/// <summary>
		/// Updates a specified group.
		/// </summary>
		/// <param name="groupUuid">The user to update.</param>
		/// <param name="permissionModel">Updated group model.</param>
		/// <param name="errorConfiguration">An delegate to configure the error handler for this operation.</param>
		public virtual void UpdateGroupPermissions(string groupUuid, PermissionsModel permissionModel, Action<IUpdateGroupPermissionsErrors> errorConfiguration = null)
		{
			// This overload takes the group UUID as a string, so it checks for empty text, not
			// Guid.Empty.
			if (string.IsNullOrEmpty(groupUuid))
			{
				throw new ArgumentNullException(nameof(groupUuid));
			}

			if (permissionModel == null)
			{
				throw new ArgumentNullException(nameof(permissionModel));
			}

			var errorHandler = new AccountServiceErrorHandler();
			if (errorConfiguration != null)
			{
				errorConfiguration(errorHandler);
			}

			var query = WebQueryProvider.Put("groups/" + groupUuid + "/permissions", permissionModel);

			Execute(query, errorHandler);
		}

		/// <summary>
		/// Deletes a specified group.
		/// </summary>
		/// <param name="groupUuid">The groups UUID.</param>
		/// <param name="errorConfiguration">An delegate to configure the error handler for this operation.</param>
		public virtual void DeleteGroup(string groupUuid, Action<IDeleteGroupErrors> errorConfiguration = null)
		{
			if (string.IsNullOrEmpty(groupUuid))
			{
				throw new ArgumentNullException(nameof(groupUuid));
			}

			var errorHandler = new AccountServiceErrorHandler();
			if (errorConfiguration != null)
			{
				errorConfiguration(errorHandler);
			}

			var query = WebQueryProvider.Delete("groups/" + groupUuid);

			Execute(query, errorHandler);
		}

		/// <summary>
		/// Deletes a list of groups.
		/// </summary>
		/// <param name="groupUuids">The groups UUID.</param>
		/// <param name="errorConfiguration">An delegate to configure the error handler for this operation.</param>
		public virtual void DeleteGroups(Guid[] groupUuids, Action<IDeleteGroupsErrors> errorConfiguration = null)
		{
			// Only null is refused; an empty array is still sent.
			if (groupUuids == null)
			{
				throw new ArgumentNullException(nameof(groupUuids));
			}
			var errorHandler = new AccountServiceErrorHandler();
			if (errorConfiguration != null)
			{
				errorConfiguration(errorHandler);
			}

			var query = WebQueryProvider.Delete("groups", groupUuids);

			Execute(query, errorHandler);
		}

		/// <summary>
		/// Updates the profile of a specific user.
		/// </summary>
		/// <param name="userUuid">The user to update.</param>
		/// <param name="profile">Account model for profile based data.</param>
		/// <param name="errorConfiguration">An delegate to configure the error handler for this operation.</param>
		public virtual void UpdateUserProfile(Guid userUuid, ProfileModel profile, Action<IUpdateUserProfileErrors> errorConfiguration = null)
		{
			if (userUuid == Guid.Empty)
			{
				throw new ArgumentException(nameof(userUuid));
			}

			if (profile == null)
			{
				throw new ArgumentNullException(nameof(profile));
			}

			var errorHandler = new AccountServiceErrorHandler();
			if (errorConfiguration != null)
			{
				errorConfiguration(errorHandler);
			}

			var query = WebQueryProvider.Put($"users/{userUuid}/profile", profile);

			Execute(query, errorHandler);
		}

		/// <summary>
		/// Updates a users password.
		/// </summary>
		/// <param name="userUuid">The user to update.</param>
		/// <param name="password">Password to update to the user.</param>
		/// <param name="errorConfiguration">An delegate to configure the error handler for this operation.</param>
		public virtual void UpdatePassword(Guid userUuid, string password, Action<IUpdateUserPasswordErrors> errorConfiguration = null)
		{
			if (userUuid == Guid.Empty)
			{
				throw new ArgumentException(nameof(userUuid));
			}

			if (string.IsNullOrEmpty(password))
			{
				throw new ArgumentNullException(nameof(password));
			}

			var errorHandler = new AccountServiceErrorHandler();
			if (errorConfiguration != null)
			{
				errorConfiguration(errorHandler);
			}

			// The password string is sent as the PUT body to the "jet" login of the given user.
			var query = WebQueryProvider.Put($"users/{userUuid}/login/jet/password", password);

			Execute(query, errorHandler);
		}

		/// <summary>
		/// Updates the password of the current user.
		/// </summary>
		/// <param name="password">Password to update to the user.</param>
		/// <param name="errorConfiguration">An delegate to configure the error handler for this operation.</param>
		public virtual void UpdateUserPassword(string password, Action<IUpdateUserPasswordErrors> errorConfiguration = null)
		{
			// There is no user parameter; the "my" path targets the current caller.
			if (string.IsNullOrEmpty(password))
			{
				throw new ArgumentNullException(nameof(password));
			}

			var errorHandler = new AccountServiceErrorHandler();

			if (errorConfiguration != null)
			{
				errorConfiguration(errorHandler);
			}

			// The interpolated string has no placeholders, so it is a plain literal.
			var query = WebQueryProvider.Put($"my/login/jet/password", password);

			Execute(query, errorHandler);
		}

		/// <summary>
		/// Deletes a specified login from a specified user.
		/// </summary>
		/// <param name="userUuid">The groups UUID.</param>
		/// <param name="loginType">The login type to remove.</param>
		/// <param name="errorConfiguration">An delegate to configure the error handler for this operation.</param>
		public virtual void DeleteLogin(Guid userUuid, string loginType, Action<IDeleteLoginErrors> errorConfiguration = null)
		{
			if (userUuid == Guid.Empty)
			{
				throw new ArgumentException(nameof(userUuid));
			}

			// The login type is placed directly into the path, so it must be non-empty to name a
			// segment.
			if (string.IsNullOrEmpty(loginType))
			{
				throw new ArgumentNullException(nameof(loginType));
			}

			var errorHandler = new AccountServiceErrorHandler();
			if (errorConfiguration != null)
			{
				errorConfiguration(errorHandler);
			}

			var query = WebQueryProvider.Delete($"users/{userUuid}/logins/{loginType}");

			Execute(query, errorHandler);
		}

		/// <summary>
		/// Validate Multi-tenant User.
		/// </summary>
		/// <param name="validationRequest">Validation Request.</param>
		/// <param name="errorConfiguration">An delegate to configure the error handler for this operation.</param>
		/// <returns>User Account.</returns>
		public virtual async Task<UserValidationModel> ValidateJstUser(UserValidationRequestModel validationRequest, Action<IValidateJstUserErrors> errorConfiguration = null)
		{
			if (validationRequest == null)
			{
				throw new ArgumentNullException(nameof(validationRequest));
			}

			var errorHandler = new AccountServiceErrorHandler();

			errorConfiguration?.Invoke(errorHandler);

			// The validation result is wrapped in Response, and only its Data is returned to the
			// caller.
			var query = WebQueryProvider.Post<Response<UserValidationModel>>("validate", validationRequest);

			var response = await this.ExecuteAsync(query, errorHandler);

			return response?.Data;
		}

		/// <summary>
		/// Validate Tenant User Login.
		/// </summary>
		/// <param name="credentials">Credentials</param>
		/// <param name="errorConfiguration">An delegate to configure the error handler for this operation.</param>
		/// <returns>Response with Localized Message</returns>
		public virtual async Task<CredentialsValidationResponseModel> ValidateLogin(CredentialsValidationRequestModel credentials, Action<IValidateLoginErrors> errorConfiguration = null)
		{
			if (credentials == null)
			{
				throw new ArgumentNullException(nameof(credentials));
			}

			var errorHandler = new AccountServiceErrorHandler();

			errorConfiguration?.Invoke(errorHandler);

			// The credentials are sent in a POST body, not in the URL.
			var query = WebQueryProvider.Post<Response<CredentialsValidationResponseModel>>("validatelogin", credentials);

			var response = await this.ExecuteAsync(query, errorHandler);

			return response?.Data;
		}

		/// <summary>
		/// Gets the roles assigned to the specific tenant user for a last logged in tenant.
		/// </summary>
		/// <param name="rolesRequest">Gets the logged in and last login tenant.</param>
		/// <param name="errorConfiguration">An delegate to configure the error handler for this operation.</param>
		/// <returns>User roles.</returns>
		public virtual async Task<UserRolesResponseModel> GetUserRoles(UserRolesRequestModel rolesRequest, Action<IGetUserRolesErrors> errorConfiguration = null)
		{
			if (rolesRequest == null)
			{
				throw new ArgumentNullException(nameof(rolesRequest));
			}

			var errorHandler = new AccountServiceErrorHandler();

			errorConfiguration?.Invoke(errorHandler);

			// Roles are fetched with a POST because the request carries a model.
			var query = WebQueryProvider.Post<Response<UserRolesResponseModel>>("getroles", rolesRequest);

			var response = await this.ExecuteAsync(query, errorHandler);

			return response?.Data;
		}

		/// <summary>
		/// Gets the profile of the current user.
		/// </summary>
		/// <param name="errorConfiguration">An delegate to configure the error handler for this operation.</param>
		/// <returns>User profile.</returns>
		public virtual ProfileModel GetMyProfile(Action<IGetMyProfileErrors> errorConfiguration = null)
		{
			var errorHandler = new AccountServiceErrorHandler();
			if (errorConfiguration != null)
			{
				errorConfiguration(errorHandler);
			}

			var query = WebQueryProvider.Get<Response<ProfileModel>>("my/profile");

			var response = Execute(query, errorHandler);

			// The response is null-checked here, so a null response returns null.
			return response?.Data;
		}

		/// <summary>
		/// Updates or adds a login to a user.
		/// </summary>
		/// <param name="userUuid">The user to update.</param>
		/// <param name="loginModel">Login Model.</param>
		/// <param name="errorConfiguration">An delegate to configure the error handler for this operation.</param>
		public virtual void UpsertUserLogin(Guid userUuid, LoginModel loginModel, Action<IUpsertUserLoginErrors> errorConfiguration = null)
		{
			if (userUuid == Guid.Empty)
			{
				throw new ArgumentException(nameof(userUuid));
			}

			if (loginModel == null)
			{
				throw new ArgumentNullException(nameof(loginModel));
			}

			var errorHandler = new AccountServiceErrorHandler();
			if (errorConfiguration != null)
			{
				errorConfiguration(errorHandler);
			}

			// A PUT on the logins collection either adds or replaces the login, as the service
			// decides.
			var query = WebQueryProvider.Put($"users/{userUuid}/logins", loginModel);

			Execute(query, errorHandler);
		}

		/// <summary>
		/// Updates the role for a specific user.
		/// </summary>
		/// <param name="userUuid">The user to update.</param>
		/// <param name="roleModel">Localized and Role Name and value.</param>
		/// <param name="errorConfiguration">An delegate to configure the error handler for this operation.</param>
		public virtual void UpdateUserRole(Guid userUuid, RoleModel roleModel, Action<IUpdateUserRoleErrors> errorConfiguration = null)
		{
			if (userUuid == Guid.Empty)
			{
				throw new ArgumentException(nameof(userUuid));
			}

			if (roleModel == null)
			{
				throw new ArgumentNullException(nameof(roleModel));
			}

			var errorHandler = new AccountServiceErrorHandler();
			if (errorConfiguration != null)
			{
				errorConfiguration(errorHandler);
			}

			var query = WebQueryProvider.Put($"users/{userUuid}/role", roleModel);

			Execute(query, errorHandler);
		}

		/// <summary>
		/// Updates a specified users permission.
		/// </summary>
		/// <param name="userUuid">The user to update.</param>
		/// <param name="permissionModel">Updated permission Model.</param>
		/// <param name="errorConfiguration">An delegate to configure the error handler for this operation.</param>
		public virtual void UpdateUserPermissions(string userUuid, PermissionsModel permissionModel, Action<IUpdateUserPermissionsErrors> errorConfiguration = null)
		{
			if (string.IsNullOrEmpty(userUuid))
			{
				throw new ArgumentNullException(nameof(userUuid));
			}

			if (permissionModel == null)
			{
				throw new ArgumentNullException(nameof(permissionModel));
			}

			var errorHandler = new AccountServiceErrorHandler();
			if (errorConfiguration != null)
			{
				errorConfiguration(errorHandler);
			}

			// The UUID is joined as a string with no format check.
			var query = WebQueryProvider.Put("users/" + userUuid + "/permissions", permissionModel);

			Execute(query, errorHandler);
		}
	}
}
