/*
 * Role lookup answer: the inherited user Uuid together with whether that user is an admin.
 */
using System.Runtime.Serialization;

namespace BelviDor.Accounts.Shared
{
    [DataContract]
    public class UserRolesResponseModel : UserIdModel
    {
        [DataMember]
        public bool IsAdmin { get; set; }
     
    }
}
