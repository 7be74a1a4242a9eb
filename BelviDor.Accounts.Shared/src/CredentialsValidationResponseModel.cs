/*
 * Data contract for the result of a credential check: a validity flag plus a UserModel, which may
 * be left null.
 */
using System.Runtime.Serialization;

namespace BelviDor.Accounts.Shared
{
    [DataContract]
    public class CredentialsValidationResponseModel
    {
        [DataMember]
        public bool CredentialsAreValid { get; set; }

        [DataMember]
        public UserModel UserModel { get; set; }


    }
}
