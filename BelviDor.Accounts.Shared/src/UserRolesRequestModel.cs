/*
 * Role lookup request: the inherited user Uuid plus a tenant Guid and an array of default login
 * group strings.
 */
using System;
using System.Runtime.Serialization;

namespace BelviDor.Accounts.Shared
{
    [DataContract]
    public class UserRolesRequestModel : UserIdModel
    {
        [DataMember]
        public Guid TenantUuid { get; set; }

        [DataMember]
        public string[] DefaultLoginGroups { get; set; }
     
    }
}
