/*
 * Records one run of a report version by a user: when it ran, its status, its duration and error
 * text when present, the option values it used, and a single output reference. Options starts
 * empty, so values can be added at once.
 */
using System;
using System.Collections.Generic;

namespace BelviDor.Database.Entities
{
    public class ReportRun
    {
        public ReportRun()
        {
            Options = new HashSet<ReportRunOption>();
        }

        public long Id { get; set; }

        public long ReportVersionId { get; set; }

        public DateTime Runtime { get; set; }

        public string ExceptionInfo { get; set; }

        public long UserId { get; set; }

        public long? Duration { get; set; }

        public short Status { get; set; }

        public bool Logged { get; set; }

        /// <summary>
        /// Null when no scheduled task is linked to this run.
        /// </summary>
        public long? ScheduledTaskId { get; set; }

        public virtual ICollection<ReportRunOption> Options { get; set; }

        public virtual ReportVersionEntity ReportVersion { get; set; }

        public virtual UserEntity User { get; set; }

        public virtual ReportRunOutput ReportRunOutput { get; set; }
    }
}
