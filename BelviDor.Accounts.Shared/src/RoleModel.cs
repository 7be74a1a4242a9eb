/*
 * Carries only an admin flag for a role.
 */
using System.Runtime.Serialization;

namespace BelviDor.Accounts.Shared
{
    public class RoleModel
    {
        [DataMember]
        public bool IsAdmin { get; set; }
    }
}
