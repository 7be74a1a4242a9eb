/*
 * Records a schema version as major, minor and revision numbers, with the time of its upgrade.
 */
using System;

namespace BelviDor.Database.Entities
{
    public class SchemaVersion
    {
        public int Major { get; set; }

        public int Minor { get; set; }

        public int Revision { get; set; }

        public DateTime Upgrade_Date { get; set; }
    }
}
