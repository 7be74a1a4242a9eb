/*
 * Response carrying permission strings, with error state taken from a base authentication
 * response.
 */
using System.Collections.Generic;
using Telrirex.PlatformIntegration.Models.Authentication;

namespace Telrirex.PlatformIntegration.Models.ProductApi
{
    public class GetUserPermissionsResponse : BaseAuthenticationResponse
    {
        public GetUserPermissionsResponse() { }
        /// <summary>
        /// Copies the error flag, message, exception and authentication result; a null source
        /// yields HasErrors false and null for the others, leaving Permissions unset.
        /// </summary>
        public GetUserPermissionsResponse(BaseAuthenticationResponse baseAuthenticationResponse)
        {
            HasErrors = baseAuthenticationResponse?.HasErrors ?? false;
            ErrorMessage = baseAuthenticationResponse?.ErrorMessage;
            Exception = baseAuthenticationResponse?.Exception;
            AuthenticationResult = baseAuthenticationResponse?.AuthenticationResult;
        }

        public IEnumerable<string> Permissions { get; set; }
    }
}
