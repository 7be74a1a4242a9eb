using System.Linq;

namespace Telrirex.Services.Shared.Models
{
    /// <summary>
    /// The web permissions of a user or group as the portal reads them.
    /// </summary>
    internal static class IdentityExtensions
    {
        public static bool HasWebPermission(this Identity identity, PermissionType permission) => identity.WebPermissions.Contains(permission);

        /// <summary>Seeing every user's reports takes the reports web permission.</summary>
        public static bool CanViewAllReports(this Identity identity) => identity.HasWebPermission(PermissionType.Reports);
    }
}
