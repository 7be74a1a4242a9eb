/*
 * Pairs one user with one web permission type, given as an int.
 */
namespace BelviDor.Database.Entities
{
    public class UserWebPermission
    {
        public long UserId { get; set; }

        public int PermissionType { get; set; }

        public virtual UserEntity User { get; set; }
    }
}
