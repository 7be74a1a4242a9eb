/*
 * Names claim types as fixed strings; upn, tid and uid are short token-style names, while the
 * others are longer custom names such as jet_group.
 */
namespace GartaDex
{
    public static class JetClaimTypes
    {
        public const string Upn = "upn";
        public const string TenantId = "tid";
        public const string UserId = "uid";
        public const string FullName = "full_name";
        public const string LoginUsername = "jst_login_username";
        public const string Group = "jet_group";
        public const string AuthenticationType = "auth_type";
    }
}
