/*
 * Base data contract identifying a user by Guid; UserModel and both user-role models inherit it.
 */
using System;
using System.Runtime.Serialization;

namespace BelviDor.Accounts.Shared
{
    [DataContract]
    public class UserIdModel
    {
        [DataMember]
        public Guid Uuid { get; set; }
    }
}
