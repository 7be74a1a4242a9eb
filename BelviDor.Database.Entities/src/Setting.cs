/*
 * Defines a named setting within one data source, with a value, scope, collection name and
 * encryption flag. Per-user and per-machine values hang off it through UserSettings and
 * MachineSettings, and the constructor starts both empty.
 */
using System.Collections.Generic;

namespace BelviDor.Database.Entities
{
    public class Setting
    {
        public Setting()
        {
            UserSettings = new HashSet<UserSetting>();
            MachineSettings = new HashSet<MachineSetting>();
        }

        public long Id { get; set; }

        public long DataSourceId { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public int Scope { get; set; }

        public string CollectionName { get; set; }

        public bool IsEncrypted { get; set; }

        public virtual DataSource DataSource { get; set; }

        public virtual ICollection<UserSetting> UserSettings { get; set; }

        public virtual ICollection<MachineSetting> MachineSettings { get; set; }
    }
}
