/*
 * Represents one numbered version of a report, identified by a Guid ReportId. It holds publish
 * details, status, file settings, options, runs and one template record. Options and ReportRuns
 * start empty in the constructor. PublishTime and PublisherId are nullable, so a version can exist
 * without publish data.
 */
using System;
using System.Collections.Generic;

namespace BelviDor.Database.Entities
{
    public class ReportVersionEntity
    {
        public ReportVersionEntity()
        {
            Options = new HashSet<ReportOptionEntity>();
            ReportRuns = new HashSet<ReportRun>();
        }

        public long Id { get; set; }

        public Guid ReportId { get; set; }

        public DateTime? PublishTime { get; set; }

        public long? PublisherId { get; set; }

        public long Version { get; set; }

        public short Status { get; set; }

        public string ExceptionInfo { get; set; }

        public string FileExtension { get; set; }

        public bool ConvertRequired { get; set; }

        public virtual ICollection<ReportOptionEntity> Options { get; set; }

        public virtual ReportEntity Report { get; set; }

        public virtual UserEntity Publisher { get; set; }

        public virtual ICollection<ReportRun> ReportRuns { get; set; }

        public virtual ReportVersionTemplate ReportVersionTemplate { get; set; }
    }
}
