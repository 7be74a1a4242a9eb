/*
 * One login of a user, pairing an authentication type string with a username and password.
 * UserModel carries an array of these.
 */
using System.Runtime.Serialization;

namespace BelviDor.Accounts.Shared
{
    [DataContract]
    public class LoginModel
    {
        [DataMember]
        public string AuthenticationType { get; set; }

        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }

    }
}
