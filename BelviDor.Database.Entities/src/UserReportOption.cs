/*
 * Holds the value one user keeps for one report option, linking ReportOptionEntity and UserEntity
 * by their ids.
 */
using System;

namespace BelviDor.Database.Entities
{
    public class UserReportOption
    {
        public Guid OptionId { get; set; }

        public long UserId { get; set; }

        public string Value { get; set; }

        public virtual ReportOptionEntity ReportOption { get; set; }

        public virtual UserEntity User { get; set; }
    }
}
