/*
 * Data contract identifying a group by a Guid alone; GroupModel builds on it.
 */
using System;
using System.Runtime.Serialization;

namespace BelviDor.Accounts.Shared
{
    [DataContract]
    public class GroupIdModel
    {
        [DataMember]
        public Guid Uuid { get; set; }
    }
}
