/*
 * A plain settings holder for the token manager: the Aad authority, the tenant, and the Microsoft
 * Graph client id and secret.
 */
namespace Telrirex.IdentityServer.Options
{
    public class TokenManagerOptions
    {
        public string AadAuthority { get; set; }
        public string Tenant { get; set; }
        public string MicrosoftGraphClientId { get; set; }
        public string MicrosoftGraphClientSecret { get; set; }
    }
}
