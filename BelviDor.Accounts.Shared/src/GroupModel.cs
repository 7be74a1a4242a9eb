/*
 * Extends GroupIdModel with a name, an admin flag, a data-source permission and an email. The
 * inherited Uuid is serialized too, because the base class is also a DataContract.
 */
using System.Runtime.Serialization;

namespace BelviDor.Accounts.Shared
{
    [DataContract]
    public class GroupModel : GroupIdModel
    {
        [DataMember]
        public string Name { get; set; }
        
        [DataMember]
        public bool IsAdmin { get; set; }

        [DataMember]
        public bool CanCreateDataSources { get; set; }

        [DataMember]
        public string EmailAddress { get; set; }
    }
}
