/*
 * Plain settings record for platform access: whether the platform is used, client and tenant
 * identifiers, secret, organisation and authentication type.
 */
namespace GartaDex
{
    public class PlatformWebSettings
    {
        public bool UsingPlatform { get; set; }
        public string ClientID { get; set; }
        public string TenantID { get; set; }
        public string Secret { get; set; }
        public int OrganizationId { get; set; }

        public ServiceAuthenticationType AuthenticationType { get; set; }
    }
}
