/*
 * Permission lookup request adding the target user id to the base fields.
 */
namespace Telrirex.PlatformIntegration.Models.ProductApi
{
    public class GetUserPermissionsRequest : BaseRequest
    {
        /// <summary>
        /// Takes no access token, so the base default applies.
        /// </summary>
        public GetUserPermissionsRequest(Microsoft.Identity.Client.AuthenticationResult authenticationResult, int organizationId, int userId)
            : base(authenticationResult, organizationId)
        {
            UserId = userId;
        }

        public int UserId { get; }
    }
}
