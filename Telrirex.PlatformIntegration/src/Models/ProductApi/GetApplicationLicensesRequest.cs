/*
 * Product API request for application licenses, adding a product name to the base request fields.
 */
namespace Telrirex.PlatformIntegration.Models.ProductApi
{
    public class GetApplicationLicensesRequest : BaseRequest
    {
        /// <summary>
        /// The access token defaults to empty, as in the base.
        /// </summary>
        public GetApplicationLicensesRequest(Microsoft.Identity.Client.AuthenticationResult authenticationResult, int organizationId, string productName, string accessToken = "")
            : base(authenticationResult, organizationId, accessToken)
        {
            ProductName = productName;
        }

        public string ProductName { get; }
    }
}
