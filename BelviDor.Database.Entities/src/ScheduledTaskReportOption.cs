/*
 * Holds the value a scheduled task supplies for one report option, linking ScheduledTaskEntity and
 * ReportOptionEntity by their ids.
 */
using System;

namespace BelviDor.Database.Entities
{
    public class ScheduledTaskReportOption
    {
        public long ScheduledTaskId { get; set; }

        public Guid OptionId { get; set; }

        public string Value { get; set; }

        public virtual ReportOptionEntity ReportOption { get; set; }

        public virtual ScheduledTaskEntity ScheduledTask { get; set; }
    }
}
