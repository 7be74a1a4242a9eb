/*
 * Entity for a scheduled report run: a nullable owner key with a User navigation, recurrence text
 * and type id, last and next run times, run-as domain credentials, report culture and mail
 * settings. The constructor creates empty report and report-option sets so those navigations can
 * be filled without null checks. The entity exposes its long Id as an ISearchResult.
 */
namespace BelviDor.Database.Entities
{
    using System;
    using System.Collections.Generic;
    using Telrirex.Services.Shared.Models;

    /// <summary>
    /// A scheduled run of one or more reports, with the owner, recurrence, run credentials and the
    /// mail that distributes the output.
    /// </summary>
    public class ScheduledTaskEntity : ISearchResult<long>
    {
        public ScheduledTaskEntity()
        {
            this.Reports = new HashSet<ReportEntity>();
            this.ScheduledTaskReportOptions = new HashSet<ScheduledTaskReportOption>();
        }

        public long Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// A null OwnerId stores a task with no owner.
        /// </summary>
        public Nullable<long> OwnerId { get; set; }
        public bool Enabled { get; set; }
        public string Recurrence { get; set; }
        public int RecurrenceTypeId { get; set; }
        /// <summary>
        /// Both run times are nullable, so a task that has not run yet, or that has no next run,
        /// holds null.
        /// </summary>
        public Nullable<DateTime> LastRunTime { get; set; }
        public Nullable<DateTime> NextRunTime { get; set; }
        public string Domain { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public int ClientTimeZoneOffset { get; set; }
        public string ReportCulture { get; set; }
        public string EmailTo { get; set; }
        public string EmailSubject { get; set; }
        public string EmailBody { get; set; }
        public short ErrorStatus { get; set; }
        public string TimeZone { get; set; }

        public virtual UserEntity User { get; set; }
        public virtual ICollection<ReportEntity> Reports { get; set; }
        public virtual ICollection<ScheduledTaskReportOption> ScheduledTaskReportOptions { get; set; }
    }
}
