/*
 * Data contract carrying a username and password pair to be checked.
 */
using System.Runtime.Serialization;

namespace BelviDor.Accounts.Shared
{
    [DataContract]
    public class CredentialsValidationRequestModel
    {
        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }


    }
}
