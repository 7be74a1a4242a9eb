/*
 * Bundles provisioning input for a tenant: a batch of users, a single user and the tenant's Guid,
 * each a separate serialized member.
 */
using System;
using System.Runtime.Serialization;

namespace BelviDor.Accounts.Shared
{
    [DataContract]
    public class ParametersModel
    {
        [DataMember]
        public UserProvisionModel[] Users { get; set; }
        [DataMember]
        public UserProvisionModel User { get; set; }
        [DataMember]
        public Guid TenantUuId { get; set; }
    }
}
