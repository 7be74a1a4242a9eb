/*
 * User profile details: name, email, language, default timezone, report target and picture bytes.
 */
using System.Runtime.Serialization;

namespace BelviDor.Accounts.Shared
{
    [DataContract]
    public class ProfileModel
    {
        [DataMember]
        public string FullName { get; set; }

        [DataMember]
        public string EmailAddress { get; set; }

        [DataMember]
        public string Language { get; set; }

        [DataMember]
        public string DefaultTimezone { get; set; }

        /// <summary>
        /// Nullable, so a profile can leave this flag unset instead of being forced to true or
        /// false.
        /// </summary>
        [DataMember]
        public bool? CeipEnabled { get; set; }

        [DataMember]
        public string OpenReportsTarget { get; set; }

        [DataMember]
        public byte[] ProfilePicture { get; set; }
    }

}
