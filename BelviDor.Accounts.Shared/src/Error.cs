/*
 * Serializable error payload pairing a numeric code with default message text and an array of
 * string parameters.
 */
using System.Runtime.Serialization;

namespace BelviDor.Accounts.Shared
{
    [DataContract]
    public class Error
    {
        [DataMember]
        public int Code { get; set; }

        [DataMember]
        public string DefaultMessage { get; set; }

        [DataMember]
        public string[] Parameters { get; set; }
    }
}
