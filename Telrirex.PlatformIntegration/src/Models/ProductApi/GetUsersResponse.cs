/*
 * Response carrying cloud users, with error state taken from a base authentication response.
 */
using System.Collections.Generic;
using Telrirex.PlatformIntegration.Models.Authentication;

namespace Telrirex.PlatformIntegration.Models.ProductApi
{
    public class GetUsersResponse : BaseAuthenticationResponse
    {
        public GetUsersResponse() { }
        public GetUsersResponse(BaseAuthenticationResponse baseAuthenticationResponse)
        {
            HasErrors = baseAuthenticationResponse?.HasErrors ?? false;
            ErrorMessage = baseAuthenticationResponse?.ErrorMessage;
            Exception = baseAuthenticationResponse?.Exception;
            AuthenticationResult = baseAuthenticationResponse?.AuthenticationResult;
        }

        /// <summary>
        /// CloudUser.BuildCloudUsersFromGetUserResponse copies these into new CloudUser objects,
        /// carrying identity, organization, status and license names but not SignInMethod,
        /// LicenseAssignments or IsAdmin.
        /// </summary>
        public IEnumerable<CloudUser> Users { get; set; }
    }
}
