/*
 * Stores the value one report option took in one run, linking ReportOptionEntity and ReportRun by
 * their ids.
 */
using System;

namespace BelviDor.Database.Entities
{
    public class ReportRunOption
    {
        public Guid OptionId { get; set; }

        public long ReportRunId { get; set; }

        public string Value { get; set; }

        public virtual ReportOptionEntity Option { get; set; }

        public virtual ReportRun ReportRun { get; set; }
    }
}
