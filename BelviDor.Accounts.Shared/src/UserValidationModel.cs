/*
 * Validation result pairing an IsJstUser flag with a UserModel, both serialized members.
 */
using System.Runtime.Serialization;

namespace BelviDor.Accounts.Shared
{
    [DataContract]
    public class UserValidationModel
    {
        [DataMember]
        public bool IsJstUser { get; set; }

        [DataMember]
        public UserModel UserModel { get; set; }

    }
}
