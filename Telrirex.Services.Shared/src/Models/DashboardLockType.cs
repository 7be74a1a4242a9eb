/*
 * Three dashboard lock states: none, current user, or other user.
 */
using System.Reflection;
using System.ServiceModel;

namespace Telrirex.Services.Shared.Models
{
    [Obfuscation(Exclude = true)]
    enum DashboardLockType
    {
        /// <summary>
        /// Zero, so default.
        /// </summary>
        None,
        CurrentUser,
        OtherUser
    }
}
