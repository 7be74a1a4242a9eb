/*
 * Shared input for product API requests, bundling the authentication result, organization id and
 * an optional access token.
 */
using Microsoft.Identity.Client;

namespace Telrirex.PlatformIntegration.Models.ProductApi
{
    public class BaseRequest
    {
        public BaseRequest(AuthenticationResult authenticationResult, int organizationId, string accessToken = "")
        {
            AuthenticationResult = authenticationResult;
            OrganizationId = organizationId;
            AccessToken = accessToken;
        }

        public AuthenticationResult AuthenticationResult { get; }
        public int OrganizationId { get; }
        /// <summary>
        /// The only settable member, so a token can be filled in after construction.
        /// </summary>
        public string AccessToken { get; set; }
    }
}
