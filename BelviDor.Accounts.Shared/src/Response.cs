/*
 * Generic wrapper placing a payload of type T under a single Data member.
 */
using System.Runtime.Serialization;

namespace BelviDor.Accounts.Shared
{
    [DataContract]
    public class Response<T>
    {
        [DataMember]
        public T Data { get; set; }
    }
}
