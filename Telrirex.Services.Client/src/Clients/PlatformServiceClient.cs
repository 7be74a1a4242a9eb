/*
 * Adapts the platform integration service to the IPlatformService contract: almost every member
 * forwards its arguments to the shared PlatformIntegrationService.Instance and returns its result.
 * User lists come back as CloudUser objects and are converted to PlatformUser through
 * CopyCloudUserToPlatformUser. The user-list methods return an empty list rather than null when
 * the service gives nothing usable back. Email validation builds on the V2 user listing and
 * reports its outcome as a success flag plus a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telrirex.PlatformIntegration;
using Telrirex.PlatformIntegration.Models;
using Telrirex.PlatformIntegration.Models.Configs;
using Telrirex.PlatformIntegration.Models.ProductApi;
using Telrirex.Services.Client.MessageHeaderProviders;
using Telrirex.Services.Shared;
using GartaDex;
using GartaDex.Resources;
using BelviDor.Accounts.Client;
using BelviDor.Shared.Client;
using IdentityModel.Client;
using System.Net.Http;
using System.Text.Json;
using Newtonsoft.Json;

namespace Telrirex.Services.Client.Clients
{
    public class PlatformServiceClient : ServiceClientBase, Telrirex.Services.Shared.IPlatformService
    {
        /// <summary>
        /// The base receives a new ErrorLocalizer for each client instance; the members below reach
        /// the platform through the shared service instance, not through the HTTP client or query
        /// provider passed here.
        /// </summary>
        public PlatformServiceClient(IHttpClient client, IWebQueryProvider webQueryProvider) : base(client, webQueryProvider, new ErrorLocalizer())
        {

        }

        public async Task<List<PlatformUser>> GetUsersS2SAsync(string clientId, string tenantId, string secret,int organizationId)
        {
            var users = new List<PlatformUser>();
            // A null result leaves users empty instead of failing.
            var cloudUsers = await PlatformIntegrationService.Instance.GetUsersS2SAsync(clientId, tenantId, secret, organizationId);
            cloudUsers?.ForEach((cloudUser) => { users.Add(CopyCloudUserToPlatformUser(cloudUser)); });

            return users;
        }

        public string UserMaintenanceUrl => PlatformIntegrationService.Instance.UserMaintenanceUrl;

        public async Task<GetUsersResponse> GetUsersS2SAsyncV2(string clientId, string tenantId, string secret, int organizationId)
        {
            return await PlatformIntegrationService.Instance.GetUsersS2SAsyncV2(clientId, tenantId, secret, organizationId);
        }

        public async Task<ICloudConfigurationVariables> GetPlatformConfigurationVariablesAsync()
        {
            return await PlatformIntegrationService.Instance.GetPlatformConfigurationVariablesAsync();
        }

        public async Task<(bool, string)> ValidateUserWithPlatformBasedOnEmailAsync(string emailAddress, string clientID, string tenantID, string secret, int organizationId)
        {
            // Starts as a failure with the not-associated message; each branch below changes only
            // what it must, so an email with no matching user keeps this default.
            var tupleToReturn = (false, StringResources.EmailNotAssociatedWithAPlatformUser);
            if(String.IsNullOrEmpty(emailAddress))
            {
                // Returns before any service call when the email is null or empty.
                return tupleToReturn;
            }

            var usersResponse = await GetUsersS2SAsyncV2(clientID, tenantID, secret, organizationId);
            if (!usersResponse.HasErrors)
            {
                var platformUsers = new List<PlatformUser>();
                usersResponse.Users?.ForEach((cloudUser) => { platformUsers.Add(CopyCloudUserToPlatformUser(cloudUser)); });
                var user = platformUsers?.FirstOrDefault(u => u.Email?.ToUpper() == emailAddress.ToUpper());
                if(user != null)
                {
                    // Status must equal this exact, case-sensitive string; any other value,
                    // including null, leaves the flag false with the not-active message.
                    if(user.UserStatus == "UserStatusActive")
                    {
                        tupleToReturn.Item1 = true;
                        tupleToReturn.Item2 = "";
                    }
                    else
                    {
                        tupleToReturn.Item2 = StringResources.UserIsNotActiveInPlatform;
                    }
                }
            }
            else
            {
                // On a service error the flag stays false and the service's own error message
                // replaces the default.
                tupleToReturn.Item2 = usersResponse.ErrorMessage;
            }


            return tupleToReturn;
        }

        public async Task<List<PlatformUser>> GetUsersB2CAsync(int organizationId, string refreshToken, string userEmail = "")
        {
            var platformUsers = new List<PlatformUser>();
            var usersResponse = await PlatformIntegrationService.Instance.GetUsersB2CAsync(refreshToken, organizationId, userEmail);
            // Errors and a null user list both yield an empty list, and the error message is
            // dropped.
            if (!usersResponse.HasErrors && usersResponse.Users != null)
            {
                usersResponse.Users?.ForEach((cloudUser) => { platformUsers.Add(CopyCloudUserToPlatformUser(cloudUser)); });
            }

            return platformUsers;

        }

        public async Task<string> RequestUserAccessTokenB2CAsync(string refreshToken)
        {
            return await PlatformIntegrationService.Instance.RequestUserAccessTokenB2CAsync(refreshToken);
        }

        public async Task<List<string>> GetConnectorSkusAsync(string clientId, string tenantId, string secret, int organizationId = 0, string refreshToken = "")
        {
            return await PlatformIntegrationService.Instance.GetConnectorSkusAsync(clientId, tenantId, secret, organizationId, refreshToken);
        }

        /// <summary>
        /// Licenses gets one PlatformLicense per entry of cloudUser.Licenses, or stays empty when
        /// that list is null; LicenseAssignments is always left empty.
        /// </summary>
        private PlatformUser CopyCloudUserToPlatformUser(CloudUser cloudUser)
        {
            var platformUser = new PlatformUser
            {
                UserId = cloudUser.UserId,
                IsAdmin = cloudUser.IsAdmin,
                Email = cloudUser.Email,
                FirstName = cloudUser.FirstName,
                LastName = cloudUser.LastName,
                OrganizationId = cloudUser.OrganizationId,
                OrganizationName = cloudUser.OrganizationName,
                Licenses = new List<PlatformLicense>(),
                UserStatus = cloudUser.UserStatus,
                LicenseAssignments = new List<PlatformLicenseAssignment>()
            };
            cloudUser.Licenses?.ForEach((license) => { platformUser.Licenses.Add(new PlatformLicense { License = license }); });

            return platformUser;
        }
    }
}
