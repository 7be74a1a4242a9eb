/*
 * Response carrying license components, with error state taken from a base authentication
 * response.
 */
using System.Collections.Generic;
using Telrirex.PlatformIntegration.Models.Authentication;

namespace Telrirex.PlatformIntegration.Models.ProductApi
{
    public class GetApplicationLicensesResponse : BaseAuthenticationResponse
    {
        public GetApplicationLicensesResponse() { }
        /// <summary>
        /// Copies the error state and authentication result; a null source leaves them null and
        /// HasErrors false, and Licenses is left for the caller to set.
        /// </summary>
        public GetApplicationLicensesResponse(BaseAuthenticationResponse baseAuthenticationResponse)
        {
            HasErrors = baseAuthenticationResponse?.HasErrors ?? false;
            ErrorMessage = baseAuthenticationResponse?.ErrorMessage;
            Exception = baseAuthenticationResponse?.Exception;
            AuthenticationResult = baseAuthenticationResponse?.AuthenticationResult;
        }

        public IEnumerable<CloudLicenseComponent> Licenses { get; set; }
    }
}
