/*
 * Input for creating a group. It has the same name, admin flag and email as GroupModel, but no
 * Uuid and no data-source permission.
 */
using System.Runtime.Serialization;

namespace BelviDor.Accounts.Shared
{
    [DataContract]
    public class GroupProvisionModel
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public bool IsAdmin { get; set; }
        
        [DataMember]
        public string EmailAddress { get; set; }
    }
}
