/*
 * Application service for user accounts. It provisions and deprovisions accounts within a tenant,
 * validates passwords and external logins, updates roles, permissions, profiles and logins, and
 * builds read models with UserMapping. Domain objects come from repositories on the unit of work
 * passed in. Most write paths mutate them, publish a domain event and then call
 * UnitOfWork.Complete, while reads and rejected validations return without completing. Disposing
 * the service disposes that unit of work, so it must not be used afterwards.
 */
using System;
using System.Linq;
using BelviDor.Accounts.Core.DomainEvents;
using BelviDor.Accounts.Core.DomainModels;
using BelviDor.Accounts.Core.Exceptions;
using BelviDor.Accounts.Core.Mappings;
using BelviDor.Accounts.Core.Utilities;
using BelviDor.Accounts.Core.UnitOfWork;
using BelviDor.Accounts.Shared;
using GartaDex;

namespace BelviDor.Accounts.Core.Services
{
    internal class UserService : IUserService, IDisposable
    {
        /// <summary>
        /// Guards Dispose so the unit of work is disposed at most once across repeated calls.
        /// </summary>
        private bool disposedValue;

        private IUnitOfWork UnitOfWork { get; }

        private IEventPublisher Publisher { get; }

        public UserService(IUnitOfWork unitOfWork, IEventPublisher publisher)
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

        public void ProvisionAccounts(Guid tenantUuid, UserProvisionModel[] userProvisionModels)
        {
            if (userProvisionModels == null)
            {
                throw new ArgumentNullException(nameof(userProvisionModels));
            }

            var tenant = UnitOfWork.TenantRepository.Find(tenantUuid);
            if (tenant == null)
            {
                throw new TenantNotFoundException(tenantUuid);
            }

            var domainEvent = new AccountsProvisionedEvent();
            foreach (var userModel in userProvisionModels)
            {
                // The login type string must name an AuthenticationType member; Enum.TryParse here
                // is case-sensitive and also accepts numeric strings. An unknown value throws
                // InvalidLoginTypeException and aborts the batch before Publish and Complete,
                // although earlier ProvisionAccount calls have already changed the tenant object
                // in memory.
                if (Enum.TryParse(userModel.DefaultLoginType, out AuthenticationType authenticationType))
                {
                    var user = tenant.ProvisionAccount(userModel.FullName, userModel.EmailAddress, authenticationType,
                        userModel.DefaultUsername, userModel.IsAdmin, userModel.Password);

                    // IsGroupUser is read from the created user rather than from the request, so
                    // the event carries the value the domain object holds.
                    domainEvent.AddAccount(user.Uuid, authenticationType, userModel.DefaultUsername,
                        userModel.FullName, userModel.EmailAddress, userModel.IsAdmin, user.IsGroupUser);
                }
                else
                {
                    throw new InvalidLoginTypeException(userModel.DefaultLoginType);
                }
            }
            Publisher.Publish(domainEvent);

            UnitOfWork.Complete();
        }

        public CredentialsValidationResponseModel ValidateLogin(
            CredentialsValidationRequestModel credentials)
        {
            if (credentials == null)
            {
                throw new ArgumentNullException(nameof(credentials));
            }

            // Password validation only considers Jet logins. An unknown username yields an invalid
            // result rather than an exception.
            var user = UnitOfWork.UserRepository.Find(AuthenticationType.Jet, credentials.Username);
            if (user == null)
            {
                return
                    new CredentialsValidationResponseModel
                    {
                        CredentialsAreValid = false
                    };
            }

            // assumes that the current user only has 1 login per authentication type.
            var login = user.LoginCollection.Single(a => a.AuthenticationType == AuthenticationType.Jet);
            // The hash is recomputed from the supplied password and the login's salt and then
            // compared as a string. A null or empty password or salt makes Hash throw
            // ArgumentException instead of returning false.
            var passwordMatch = HashUtility.IsPasswordMatch(credentials.Password, login.Salt, login.Password);
            if (!passwordMatch)
            {
                return
                    new CredentialsValidationResponseModel
                    {
                        CredentialsAreValid = false
                    };
            }

            // On a match, the response carries the user with all logins and the profile. Nothing
            // is written, so Complete is never called here.
            var userModel = new UserMapping(user)
                .IncludeLogins()
                .IncludeProfile()
                .Build();

            return new CredentialsValidationResponseModel
            {
                CredentialsAreValid = true,
                UserModel = userModel
            };
        }

        public UserValidationModel ValidateJstUser(Guid tenantUuid, UserValidationRequestModel request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // The lookup key is the requested login type plus the default username. An unparsable
            // type throws before any repository access.
            if (!Enum.TryParse(request.UserProvisionModel.DefaultLoginType, out AuthenticationType authenticationType))
            {
                throw new InvalidLoginTypeException(request.UserProvisionModel.DefaultLoginType);
            }

            var user = UnitOfWork.UserRepository.Find(authenticationType,
                request.UserProvisionModel.DefaultUsername);

            if (user == null)
            {
                // User does not exist. Search for JetGroup name before proceeding.
                if (!IsUserInJetGroup(request))
                {
                    return new UserValidationModel
                    {
                        IsJstUser = false
                    };
                }

                // The tenant is loaded only on the creation path, so only this path can throw
                // TenantNotFoundException.
                var tenant = UnitOfWork.TenantRepository.Find(tenantUuid);
                if (tenant == null)
                {
                    throw new TenantNotFoundException(tenantUuid);
                }

                var userModel = request.UserProvisionModel;
                var domainEvent = new AccountsProvisionedEvent();

                // The event below records the new account with isAdmin false and isGroupUser true,
                // passed positionally in the same order as in ProvisionAccounts.
                user = tenant.ProvisionGroupUser(userModel.FullName, userModel.EmailAddress, authenticationType,
                    userModel.DefaultUsername);
                // The language is changed only for a non-blank SelectedLanguage, and a blank value
                // keeps the stored one. The existing-user branch applies the same rule.
                if (!string.IsNullOrWhiteSpace(request.SelectedLanguage))
                {
                    user.Profile.SetLanguage(request.SelectedLanguage);
                }
                domainEvent.AddAccount(user.Uuid, authenticationType, userModel.DefaultUsername,
                    userModel.FullName, userModel.EmailAddress, false, true);

                Publisher.Publish(domainEvent);
            }
            else
            {
                // if the user already exists, just check to make sure that, if the user
                // is a group user, that they're still in the right AD group. if not,
                // they can't log in.
                if (user.IsGroupUser && !IsUserInJetGroup(request))
                {
                    return new UserValidationModel
                    {
                        IsJstUser = false
                    };
                }
                if (!string.IsNullOrWhiteSpace(request.SelectedLanguage))
                {
                    user.Profile.SetLanguage(request.SelectedLanguage);
                }
            }

            // Two paths reach this save: a newly created user whose event is already published, or
            // an existing user who may have a language change. The early returns above leave the
            // unit of work uncompleted.
            UnitOfWork.Complete();

            // The result includes logins but not the profile.
            var result =
                new UserMapping(user)
                    .IncludeLogins()
                    .Build();

            return new UserValidationModel
            {
                IsJstUser = true,
                UserModel = result
            };
        }

        public UserRolesResponseModel GetUserRoles(Guid tenantUuid,
            UserRolesRequestModel rolesRequest)
        {
            if (rolesRequest == null)
            {
                throw new ArgumentNullException(nameof(rolesRequest));
            }

            var user = UnitOfWork.UserRepository.Find(rolesRequest.Uuid);
            if (user == null)
            {
                throw new UserNotFoundException(rolesRequest.Uuid);
            }

            var roles = new UserRolesResponseModel
            {
                Uuid = rolesRequest.Uuid,
                IsAdmin = false
            };

            // A user flagged admin who is not a group user is admin outright. Everyone else,
            // including group users with IsAdmin set, is admin only if some group named in
            // DefaultLoginGroups is an admin group. For example, a group user whose request lists
            // groups A and B is admin when either A or B is found with IsAdmin true.
            if (user.IsAdmin && !user.IsGroupUser)
            {
                roles.IsAdmin = true;
            }
            else
            {
                var groups = UnitOfWork.GroupRepository.FindByNames(rolesRequest.DefaultLoginGroups);
                roles.IsAdmin = groups.Any(g => g.IsAdmin);
            }
            return roles;
        }

        public UserModel GetUser(Guid uuid)
        {
            var user = UnitOfWork.UserRepository.Find(uuid);
            if (user == null)
            {
                throw new UserNotFoundException(uuid);
            }

            return new UserMapping(user)
                .IncludeProfile()
                .IncludeLogins()
                .Build();
        }

        public PageModel<UserModel> GetUsers()
        {
            var users = UnitOfWork.UserRepository.GetAll(false);
            var userModels = users.Select(u => new UserMapping(u)
                .IncludeProfile()
                .IncludeLogins()
                .Build());

            // As with groups, all users come back as page 0 sized to the user count. The users
            // sequence is enumerated by both Count and ToArray.
            return new PageModel<UserModel>
            {
                Page = 0,
                PageSize = users.Count(),
                Items = userModels.ToArray()
            };
        }

        public void UpdateUserRole(Guid uuid, RoleModel roleModel)
        {
            if (roleModel == null)
            {
                throw new ArgumentNullException(nameof(roleModel));
            }

            var user = UnitOfWork.UserRepository.Find(uuid);
            if (user == null)
            {
                throw new UserNotFoundException(uuid);
            }

            // The event and the save happen even when the role value is unchanged. Compare
            // UpdatePermissions, which acts only when TrySetCanCreateDataSources returns true.
            user.UpdateAdminRole(roleModel.IsAdmin);

            var domainEvent = new UserRoleUpdatedEvent(uuid, roleModel.IsAdmin);
            Publisher.Publish(domainEvent);

            UnitOfWork.Complete();
        }

        public void UpdatePermissions(Guid uuid, PermissionsModel permissionModel)
        {
            if (permissionModel == null)
            {
                throw new ArgumentNullException(nameof(permissionModel));
            }

            var user = UnitOfWork.UserRepository.Find(uuid);
            if (user == null)
            {
                throw new UserNotFoundException(uuid);
            }

            // A false result skips both publishing and saving.
            if (user.TrySetCanCreateDataSources(permissionModel.CanCreateDataSources))
            {
                var domainEvent = new UserPermissionsUpdatedEvent(uuid, permissionModel.CanCreateDataSources);
                Publisher.Publish(domainEvent);
                UnitOfWork.Complete();
            }
        }

        public void DeprovisionAccounts(Guid tenantUuid, Guid currentUserUuid, Guid[] uuids)
        {
            if (uuids == null)
            {
                throw new ArgumentNullException(nameof(uuids));
            }

            // Self-deletion is checked before the tenant lookup, so it is reported even for an
            // unknown tenant.
            if (uuids.Contains(currentUserUuid))
            {
                throw new DeleteSelfException(currentUserUuid);
            }

            var tenant = UnitOfWork.TenantRepository.Find(tenantUuid);
            if (tenant == null)
            {
                throw new TenantNotFoundException(tenantUuid);
            }

            var domainEvent = new AccountsDeprovisionedEvent();
            // Accounts are deprovisioned one at a time. An exception from DeprovisionAccount stops
            // the loop before any event is published or Complete is called.
            foreach (var uuid in uuids)
            {
                tenant.DeprovisionAccount(uuid);
                domainEvent.AddAccount(uuid);
            }

            Publisher.Publish(domainEvent);
            UnitOfWork.Complete();
        }

        public ProfileModel GetUserProfile(Guid userUuid)
        {
            var user = UnitOfWork.UserRepository.Find(userUuid);
            if (user == null)
            {
                throw new UserNotFoundException(userUuid);
            }

            return new ProfileMapping(user.Profile).Build();
        }

        public void UpdateUserProfile(Guid uuid, ProfileModel profile)
        {
            var user = UnitOfWork.UserRepository.Find(uuid);
            if (user == null)
            {
                throw new UserNotFoundException(uuid);
            }

            // Only FullName and EmailAddress are taken from the model, so language, timezone and
            // the other profile fields are left as stored.
            user.Profile.SetFullName(profile.FullName);
            user.Profile.SetEmailAddress(profile.EmailAddress);
            var domainEvent = new UserProfileUpdatedEvent(uuid, profile.FullName, profile.EmailAddress);
            Publisher.Publish(domainEvent);

            UnitOfWork.Complete();
        }

        public void UpsertUserLogin(Guid uuid, LoginModel login)
        {
            if (login == null)
            {
                throw new ArgumentNullException(nameof(login));
            }

            // A null or empty username is reported as ArgumentNullException with the parameter
            // name Username.
            if (string.IsNullOrEmpty(login.Username))
            {
                throw new ArgumentNullException(nameof(login.Username));
            }

            if (!Enum.TryParse(login.AuthenticationType, out AuthenticationType loginType))
            {
                throw new InvalidLoginTypeException(login.AuthenticationType);
            }

            var user = UnitOfWork.UserRepository.Find(uuid);
            if (user == null)
            {
                throw new UserNotFoundException(uuid);
            }

            // find any user that matches query above. if the user being
            // found is not the same as the one being modified, then this
            // becomes a duplicate login.
            var existingUser = UnitOfWork.UserRepository.Find(loginType, login.Username);
            if (existingUser != null && user != existingUser)
            {
                throw new DuplicateLoginException();
            }

            user.MapIdentity(loginType, login.Username);
            var domainEvent = new LoginUpdatedEvent(uuid, login.Username, loginType);
            Publisher.Publish(domainEvent);

            UnitOfWork.Complete();
        }

        public void DeleteLogin(Guid userUuid, AuthenticationType loginType)
        {
            var user = UnitOfWork.UserRepository.Find(userUuid);
            if (user == null)
            {
                throw new UserNotFoundException(userUuid);
            }

            // This method makes no check of its own that a login of that type exists before
            // publishing LoginDeletedEvent.
            user.DeleteLogin(loginType);
            var domainEvent = new LoginDeletedEvent(userUuid, loginType);
            Publisher.Publish(domainEvent);

            UnitOfWork.Complete();
        }

        public void UpdatePassword(Guid userUuid, string password)
        {
            var user = UnitOfWork.UserRepository.Find(userUuid);
            if (user == null)
            {
                throw new UserNotFoundException(userUuid);
            }

            // The format check runs only after the user is found, so an unknown user throws
            // UserNotFoundException even with a badly formatted password. No event is published
            // for a password change; only the unit of work is completed.
            if (!password.IsValidPasswordFormat())
            {
                throw new InvalidPasswordFormatException();
            }

            user.UpdatePassword(password);

            UnitOfWork.Complete();
        }

        private bool IsUserInJetGroup(UserValidationRequestModel request)
        {
            // Group membership only counts for default logins. For any other login this returns
            // false, which makes ValidateJstUser reject both new users and existing group users.
            if (!request.IsDefaultLogin)
            {
                return false;
            }

            // Returns true when at least one of the request's group names matches a stored group;
            // the groups' admin flags play no part.
            var jetGroups = UnitOfWork.GroupRepository.FindByNames(request.Groups);
            return jetGroups.Any();
        }

        #region IDisposable Support

        /// <summary>
        /// With disposing true, the unit of work is disposed once, and disposedValue makes later
        /// calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    UnitOfWork.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
