/*
 * Describes one option of a report version, tied to it by ReportVersionId. It links the option to
 * the values that users, report runs and scheduled tasks hold for it. The constructor starts all
 * three value collections empty, so a new option can take added values without a null check.
 */
using System;
using System.Collections.Generic;

namespace BelviDor.Database.Entities
{
    public class ReportOptionEntity
    {
        public ReportOptionEntity()
        {
            UserReportOptions = new HashSet<UserReportOption>();
            ReportRunOptions = new HashSet<ReportRunOption>();
            ScheduledTaskReportOptions = new HashSet<ScheduledTaskReportOption>();
        }

        public Guid Id { get; set; }

        public string Title { get; set; }

        public string Value { get; set; }

        public bool HasLookup { get; set; }

        public short Sort { get; set; }

        public long ReportVersionId { get; set; }

        public bool IsDataSource { get; set; }

        public virtual ICollection<UserReportOption> UserReportOptions { get; set; }

        public virtual ReportVersionEntity ReportVersion { get; set; }

        public virtual ICollection<ReportRunOption> ReportRunOptions { get; set; }

        public virtual ICollection<ScheduledTaskReportOption> ScheduledTaskReportOptions { get; set; }
    }
}
