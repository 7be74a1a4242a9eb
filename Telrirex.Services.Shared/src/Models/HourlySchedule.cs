namespace Telrirex.Services.Shared.Models
{
    using System;
    using System.Reflection;
    using System.Runtime.Serialization;

    /// <summary>
    /// The minutely schedule with its interval read as hours: the same daily window handling, with
    /// the interval clamped to 1..24 hours.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "HourlySchedule", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    public class HourlySchedule : MinutelySchedule
    {
        public override int RecurrenceIntervalInMinutes
        {
            get { return RecurrenceInterval * 60; }
        }

        protected override int MaxIntervalSize
        {
            get { return 24; }
        }

        public HourlySchedule(DateTime? startTime, int recurrenceInterval)
            : base(startTime, recurrenceInterval)
        {
        }

        public HourlySchedule(DateTime? startTime, int recurrenceInterval, bool runBetweenSetTimes, DateTime dailyStartTime, DateTime dailyEndTime)
            : base(startTime, recurrenceInterval, runBetweenSetTimes, dailyStartTime, dailyEndTime)
        {
        }
    }
}
