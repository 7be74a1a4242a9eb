/*
 * Input for creating a user: an identity Guid, name, email, default login type and username, admin
 * flag, password and platform refresh token. The login type and username pair mirrors the
 * AuthenticationType and Username fields of LoginModel.
 */
using System;
using System.Runtime.Serialization;

namespace BelviDor.Accounts.Shared
{
    [DataContract]
    public class UserProvisionModel
    {
        [DataMember]
        public Guid UuId { get; set; }

        [DataMember]
        public string FullName { get; set; }

        [DataMember]
        public string EmailAddress { get; set; }

        [DataMember]
        public string DefaultLoginType { get; set; }

        [DataMember]
        public string DefaultUsername { get; set; }

        [DataMember]
        public bool IsAdmin { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string PlatformRefreshToken { get; set; }
    }
}
