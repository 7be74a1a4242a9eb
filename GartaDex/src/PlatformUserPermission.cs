/*
 * Carries one permission name string for a platform user.
 */
namespace GartaDex
{
    internal class PlatformUserPermission
    {
        public string Permission { get; set; }
    }
}
