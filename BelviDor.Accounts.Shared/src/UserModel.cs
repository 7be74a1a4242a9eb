/*
 * Full user record that extends UserIdModel with a profile, logins, admin and data-source flags,
 * and a platform refresh token. The base Uuid is serialized alongside these members.
 */
using System.Runtime.Serialization;

namespace BelviDor.Accounts.Shared
{
    [DataContract]
    public class UserModel : UserIdModel
    {
        [DataMember]
        public ProfileModel Profile { get; set; }

        [DataMember]
        public LoginModel[] Logins { get; set; }

        [DataMember]
        public bool IsAdmin { get; set; }

        [DataMember]
        public bool CanCreateDataSources { get; set; }

        [DataMember]
        public string PlatformRefreshToken { get; set; }
    }
}
