/*
 * Runs the sign-in checks against the account service after a login has produced a claims
 * resolver. ExecuteLoginFlow validates the user and rejects anyone not flagged as a Jst user. It
 * then picks a resolver for the configured default login type, fetches the user's roles using that
 * resolver's groups, and builds a JetPrincipal. ValidateJstUser performs only the validation step.
 * Both use a service-to-service account client, and a service-not-running error from either
 * request becomes a LoginException.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Telrirex.IdentityServer.Exceptions;
using Telrirex.IdentityServer.Extensions;
using Telrirex.IdentityServer.Services;
using GartaDex;
using GartaDex.DomainManagement;
using GartaDex.Identity;
using GartaDex.Resources;
using BelviDor.Accounts.Client;
using BelviDor.Accounts.Shared;
using BelviDor.Shared.Client;
using Microsoft.Extensions.Configuration;

namespace Telrirex.IdentityServer.DomainManagement
{
    public class LoginDirector : ILoginDirector
    {
        private readonly IConfiguration myConfiguration;
        private readonly IJetAccountServiceClientProvider myAccountServiceClientProvider;
        private readonly IClaimsResolverFactory myClaimsResolverFactory;

        public LoginDirector(IConfiguration configuration, IJetAccountServiceClientProvider accountServiceClientProvider,
            IClaimsResolverFactory claimsResolverFactory)
        {
            myConfiguration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            myAccountServiceClientProvider = accountServiceClientProvider ?? throw new ArgumentNullException(nameof(accountServiceClientProvider));
            myClaimsResolverFactory = claimsResolverFactory ?? throw new ArgumentNullException(nameof(claimsResolverFactory));
        }

        public async Task<JetPrincipal> ExecuteLoginFlow(IClaimsResolver currentLoginResolver, ServiceAuthenticationType currentLoginType, string selectedLanguage)
        {
            // A login counts as the default one when its type equals the type configured for this
            // server. For example, an Office365 login on a server configured for Windows is
            // non-default.
            var defaultLoginType = myConfiguration.GetAuthenticationType();
            var isDefaultLogin = (defaultLoginType == currentLoginType);

            var accountsClient = await myAccountServiceClientProvider.GetServiceToServiceAccountServiceClientAsync();
            var userValidationResponse = await CallValidateUser(accountsClient, currentLoginResolver, currentLoginType, isDefaultLogin, selectedLanguage);

            // A user who is not a Jst user stops the flow here, before any roles are requested.
            if (!userValidationResponse.IsJstUser)
            {
                throw new LoginException(StringResources.AuthorizationFailedMessage,
                    LoginExceptionType.InvalidJstUser);
            }

            // For a non-default login, the factory builds a resolver for the default type from the
            // validated user model. Roles are then computed from the default login's groups rather
            // than from the login just used.
            var defaultLoginResolver = GetDefaultLoginClaimsResolver(userValidationResponse, currentLoginResolver, defaultLoginType, isDefaultLogin);
            var userRolesResponse = await CallGetUserRoles(accountsClient, userValidationResponse, defaultLoginResolver);

            var userModel = userValidationResponse.UserModel;
            var identityProvider = currentLoginType.ToIdentityProvider();
            var tenantUuid = IdentityConstants.Settings.DefaultTenantUuid;
            // Only a non-default login records the username of the user's login of the current
            // type; for the default login this stays null.
            var realLoginUsername = (isDefaultLogin) 
                ? null
                : userValidationResponse.UserModel.Logins.FirstOrDefault(l => l.AuthenticationType == currentLoginType.ToDataMemberString()).Username;

            return new JetPrincipal(userModel.Uuid, tenantUuid, identityProvider, defaultLoginResolver, currentLoginType, userRolesResponse.IsAdmin, realLoginUsername);
        }

        public async Task<UserValidationModel> ValidateJstUser(IClaimsResolver currentLoginResolver, ServiceAuthenticationType currentLoginType, string selectedLanguage)
        {
            var defaultLoginType = myConfiguration.GetAuthenticationType();
            var isDefaultLogin = (defaultLoginType == currentLoginType);

            var accountsClient = await myAccountServiceClientProvider.GetServiceToServiceAccountServiceClientAsync();
            return await CallValidateUser(accountsClient, currentLoginResolver, currentLoginType, isDefaultLogin, selectedLanguage);
        }

        private async Task<UserValidationModel> CallValidateUser(AccountServiceClient accountsClient, IClaimsResolver currentLoginResolver,
            ServiceAuthenticationType currentLoginType, bool isDefaultLogin, string selectedLanguage)
        {
            // Groups are sent only for a default login, and any other login sends an empty array.
            // In that case group names reach the service later, through CallGetUserRoles.
            var userRequest = new UserValidationRequestModel
            {
                UserProvisionModel = new UserProvisionModel
                {
                    DefaultLoginType = currentLoginType.ToDataMemberString(),
                    DefaultUsername = currentLoginResolver.GetLoginUsername(),
                    FullName = currentLoginResolver.GetFullName(),
                    EmailAddress = currentLoginResolver.GetEmail()
                },
                TenantUuid = IdentityConstants.Settings.DefaultTenantUuid,
                SelectedLanguage = selectedLanguage,
                IsDefaultLogin = isDefaultLogin,
                Groups = (isDefaultLogin) 
                    ? (await currentLoginResolver.GetGroupNamesAsync()).ToArray() 
                    : new string[0]
            };

            // The error hook replaces service-not-running handling with ServiceNotRunningCallback,
            // which throws. This await therefore either returns the response or ends in a
            // LoginException for that case.
            var response = await accountsClient.ValidateJstUser(userRequest, errors =>
            {
                errors.ServiceNotRunning = ServiceNotRunningCallback;
            });

            return response;
        }

        private IClaimsResolver GetDefaultLoginClaimsResolver(UserValidationModel userValidationResponse, IClaimsResolver currentLoginResolver, 
            ServiceAuthenticationType defaultLoginType, bool isDefaultLogin)
        {
            return (isDefaultLogin)
                ? currentLoginResolver
                : myClaimsResolverFactory.GetClaimsResolver(defaultLoginType, userValidationResponse.UserModel);
        }

        private async Task<UserRolesResponseModel> CallGetUserRoles(AccountServiceClient accountsClient, UserValidationModel userValidationResponse,
            IClaimsResolver defaultLoginResolver)
        {
            // The roles request carries the validated user's Uuid, the fixed default tenant and
            // the default-login resolver's groups. ExecuteLoginFlow copies the response's IsAdmin
            // flag into the principal.
            var userRolesRequest = new UserRolesRequestModel
            {
                Uuid = userValidationResponse.UserModel.Uuid,
                TenantUuid = IdentityConstants.Settings.DefaultTenantUuid,
                DefaultLoginGroups = (await defaultLoginResolver.GetGroupNamesAsync()).ToArray()
            };

            var response = await accountsClient.GetUserRoles(userRolesRequest, errors =>
            {
                errors.ServiceNotRunning = ServiceNotRunningCallback;
            });

            return response;
        }

        /// <summary>
        /// Declared to return bool for the error callback, but it never returns: it always throws a
        /// LoginException with the service's translated message and the ServiceNotRunning type.
        /// </summary>
        private bool ServiceNotRunningCallback(BelviDorServiceError context)
        {
            throw new LoginException(context.TranslatedMessage, LoginExceptionType.ServiceNotRunning);
        }
    }
}
