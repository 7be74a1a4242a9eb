/*
 * Data contract carrying only the flag for whether data sources may be created.
 */
using System.Runtime.Serialization;

namespace BelviDor.Accounts.Shared
{
    [DataContract]
    public class PermissionsModel
    {
        [DataMember]
        public bool CanCreateDataSources { get; set; }
    }
}
