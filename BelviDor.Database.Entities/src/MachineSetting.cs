/*
 * Stores a setting value for one user on one named machine, linked to the setting and to the user.
 */
namespace BelviDor.Database.Entities
{
    public class MachineSetting
    {
        public long SettingId { get; set; }
        public long UserId { get; set; }
        public string Value { get; set; }
        public string Machine { get; set; }
    
        public virtual Setting Setting { get; set; }
        public virtual UserEntity User { get; set; }
    }
}
