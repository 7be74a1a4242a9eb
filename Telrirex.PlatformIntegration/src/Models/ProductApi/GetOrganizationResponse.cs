/*
 * Response carrying organizations, with error state taken from a base authentication response.
 */
using System.Collections.Generic;
using Telrirex.PlatformIntegration.Models.Authentication;

namespace Telrirex.PlatformIntegration.Models.ProductApi
{
    public class GetOrganizationResponse : BaseAuthenticationResponse
    {
        public GetOrganizationResponse() { }
        /// <summary>
        /// Copies the four base fields; with a null source HasErrors becomes false and the rest
        /// null, and Organizations stays unset until assigned.
        /// </summary>
        public GetOrganizationResponse(BaseAuthenticationResponse baseAuthenticationResponse)
        {
            HasErrors = baseAuthenticationResponse?.HasErrors ?? false;
            ErrorMessage = baseAuthenticationResponse?.ErrorMessage;
            Exception = baseAuthenticationResponse?.Exception;
            AuthenticationResult = baseAuthenticationResponse?.AuthenticationResult;
        }

        public IEnumerable<CloudOrganization> Organizations { get; set; }
    }
}
