/*
 * Holds one table's read permission and a dictionary of per-record permissions, both serialized as
 * data members; the constructor defaults the read permission to Undefined and starts the
 * dictionary empty.
 */
using System.Runtime.Serialization;

namespace Telrirex.Data.Nav
{
    [DataContract]
    internal class NavTablePermission
    {
        [DataMember]
        public  NavTableDataReadPermission ReadPermission { get; set; }
        [DataMember]
        public NavRecordPermissionDictionary RecordPermissions { get; private set; }



        public NavTablePermission(NavTableDataReadPermission readPermission = NavTableDataReadPermission.Undefined )
        {
            this.ReadPermission = readPermission ; 
            this.RecordPermissions = new NavRecordPermissionDictionary();
        }
    }
}
