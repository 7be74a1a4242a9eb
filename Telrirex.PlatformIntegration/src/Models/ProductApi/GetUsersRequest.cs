/*
 * User listing request adding an optional licensed-users filter to the base fields.
 */
namespace Telrirex.PlatformIntegration.Models.ProductApi
{
    public class GetUsersRequest : BaseRequest
    {
        public GetUsersRequest(Microsoft.Identity.Client.AuthenticationResult authenticationResult, int organizationId, string accessToken = "", bool? licensedUsersOnly = null)
            : base(authenticationResult, organizationId, accessToken)
        {
            LicensedUsersOnly = licensedUsersOnly;
        }

        /// <summary>
        /// Nullable and settable: null when the caller passes no value, otherwise true or false.
        /// </summary>
        public bool? LicensedUsersOnly { get; set; }
    }
}
