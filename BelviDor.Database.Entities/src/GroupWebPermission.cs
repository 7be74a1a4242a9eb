/*
 * Grants one int permission type to one group, named by the pair GroupId and PermissionType.
 */
namespace BelviDor.Database.Entities
{
    public class GroupWebPermission
    {
        public long GroupId { get; set; }
        public int PermissionType { get; set; }
    
        public virtual GroupEntity Group { get; set; }
    }
}
