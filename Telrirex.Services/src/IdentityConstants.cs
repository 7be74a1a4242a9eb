using System;

namespace GartaDex
{
    /// <summary>
    /// Identity values shared by the service tier, the token server and the database set-up.
    /// </summary>
    internal static class IdentityConstants
    {
        internal static class Settings
        {
            /// <summary>
            /// The one tenant a service tier installation has.
            /// </summary>
            public static readonly Guid DefaultTenantUuid = new Guid("6f1c0a52-3d0e-4b8e-9a57-1e2f4c7d9b10");
        }
    }
}
