/*
 * Holds one user's own value for a Setting, linked by SettingId and UserId.
 */
namespace BelviDor.Database.Entities
{
    public class UserSetting
    {
        public long SettingId { get; set; }

        public long UserId { get; set; }

        public string Value { get; set; }

        public virtual Setting Setting { get; set; }

        public virtual UserEntity User { get; set; }
    }
}
