/*
 * Organization lookup request with only base fields; it takes no access token, so AccessToken
 * starts empty but stays settable.
 */
namespace Telrirex.PlatformIntegration.Models.ProductApi
{
    public class GetOrganizationRequest : BaseRequest
    {
        public GetOrganizationRequest(Microsoft.Identity.Client.AuthenticationResult authenticationResult, int organizationId)
            : base(authenticationResult, organizationId)
        { }
    }
}
