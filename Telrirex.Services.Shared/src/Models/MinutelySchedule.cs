/*
 * Builds the Quartz triggers for a job that repeats every N minutes, either all day or only inside
 * a daily window. The window is stored as UTC times of day. GetTriggers first fills in missing
 * window bounds and clamps the interval, writing those values back onto the schedule. It then
 * returns one trigger, or two when the window wraps past UTC midnight: an evening trigger that
 * runs up to 23:59:59, and a morning trigger whose first run stays on the interval grid carried
 * over from the evening.
 */
namespace Telrirex.Services.Shared.Models
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.Serialization;
    using GartaDex;
    using Quartz;

    [Obfuscation(Exclude = true)]
    [DataContract(Name = "MinutelySchedule", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    public class MinutelySchedule : ScheduleBase
    {
        [DataMember]
        public bool RunsBetweenSetTimes { get; set; }

        [DataMember]
        public TimeOfDay DailyStartTime { get; set; }

        [DataMember]
        public TimeOfDay DailyEndTime { get; set; }

        public virtual int RecurrenceIntervalInMinutes
        {
            // The base interval is already in minutes and is passed through unchanged.
            get{return RecurrenceInterval;}
        }

        // Converts TimeOfDay into a UTC DateTime on the current date.
        public virtual DateTime DailyStartDateTime
        {
            get
            {
                if (DailyStartTime != null)
                {
                    return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DailyStartTime.Hour, DailyStartTime.Minute, DailyStartTime.Second, DateTimeKind.Utc);
                }

                return DateTime.Now;
            }
        }

        public virtual DateTime DailyEndDateTime
        {
            get
            {
                if (DailyEndTime != null)
                {
                    return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DailyEndTime.Hour, DailyEndTime.Minute, DailyEndTime.Second, DateTimeKind.Utc);
                }

                return DateTime.Now;
            }
        }

        public MinutelySchedule(DateTime? startTime, int recurrenceInterval)
            : base(startTime, recurrenceInterval)
        {
        }

        public MinutelySchedule(DateTime? startTime, int recurrenceInterval, bool runBetweenSetTimes, DateTime dailyStartTime, DateTime dailyEndTime)
            : this(startTime, recurrenceInterval)
            {
            RunsBetweenSetTimes = runBetweenSetTimes;
            // The daily times are converted to UTC before their clock parts are taken, so the
            // stored window matches the UTC time zone used by GetSchedule.
            dailyStartTime = DateUtility.ConvertToUTC(dailyStartTime);
            dailyEndTime = DateUtility.ConvertToUTC(dailyEndTime);
            DailyStartTime = new TimeOfDay(dailyStartTime.Hour, dailyStartTime.Minute, dailyStartTime.Second);
            DailyEndTime = new TimeOfDay(dailyEndTime.Hour, dailyEndTime.Minute, dailyEndTime.Second);
            }

        public override ISet<ITrigger> GetTriggers(string identitySeed, TimeZoneInfo timeZone)
        {
            // A missing window defaults to the whole day, from 00:00:00 to 23:59:59.
            if (DailyStartTime == null) DailyStartTime = new TimeOfDay(0, 0, 0);

            if (DailyEndTime == null) DailyEndTime = new TimeOfDay(23, 59, 59);

            // The interval is capped at MaxIntervalSize; with the default cap, 90 becomes 60. An
            // interval of 0 is then raised to 1.
            if (RecurrenceInterval > MaxIntervalSize) RecurrenceInterval = MaxIntervalSize;

            if (RecurrenceInterval == 0) RecurrenceInterval = 1;

            // StartTime must have a value here; reading Value on a null nullable throws
            // InvalidOperationException.
            var utcStartTime = (DateTimeOffset)DateUtility.ConvertToUTC(StartTime.Value);

            var result = new HashSet<ITrigger>();
            if (RunsBetweenSetTimes && RunBetweenTimesCrossMidnightUtc)
                {
                var evening = TriggerBuilder.Create().WithIdentity(identitySeed + "-1")
                    .WithSchedule(GetSchedule(DailyStartTime, new TimeOfDay(23, 59, 59)))
                    .StartAt(utcStartTime);
                result.Add(evening.Build());

                // The morning trigger is added only if the first grid slot after midnight is no
                // later than the end time. For example, with start 23:50, interval 30 and end
                // 00:10, the first slot is 00:20, so only the evening trigger is created.
                var nextMorning = GetFirstFireTimeAfterMidnight();
                if (nextMorning.Hour < DailyEndTime.Hour || (nextMorning.Hour == DailyEndTime.Hour && nextMorning.Minute <= DailyEndTime.Minute))
                    {
                    var morning = TriggerBuilder.Create().WithIdentity(identitySeed + "-2")
                        .WithSchedule(GetSchedule(nextMorning, DailyEndTime))
                        .StartAt(utcStartTime);
                    result.Add(morning.Build());
                    }
        }
            else
                {
                // This branch covers both a window that does not cross midnight and the all-day
                // case, where GetSchedule ignores the times.
                var trigger = TriggerBuilder.Create().WithIdentity(identitySeed + "-1")
                    .WithSchedule(GetSchedule(DailyStartTime, DailyEndTime))
                    .StartAt(utcStartTime)
                    .Build();
                result.Add(trigger);
                }

            return result;
            }

        /// <summary>
        /// Only windowed schedules use the start and end times, with
        /// DailyTimeIntervalScheduleBuilder in UTC. The all-day case repeats forever with a simple
        /// interval.
        /// </summary>
        private IScheduleBuilder GetSchedule(TimeOfDay startTime, TimeOfDay endTime)
        {
            if (RunsBetweenSetTimes)
        {
                return DailyTimeIntervalScheduleBuilder.Create()
                .WithIntervalInMinutes(RecurrenceIntervalInMinutes)
                .StartingDailyAt(startTime)
                .EndingDailyAt(endTime)
                .InTimeZone(TimeZoneInfo.Utc)
                .WithMisfireHandlingInstructionDoNothing();
            }

            return SimpleScheduleBuilder.Create()
            .RepeatForever()
            .WithIntervalInMinutes(RecurrenceIntervalInMinutes)
            .WithMisfireHandlingInstructionNextWithRemainingCount();
        }

        /// <summary>
        /// This is the upper bound applied to the interval in GetTriggers. It is virtual, so
        /// derived schedules can change it.
        /// </summary>
        protected virtual int MaxIntervalSize
        {
            get { return 60;}
            }

        private bool RunBetweenTimesCrossMidnightUtc
            {
            // The window wraps when the start hour is later than the end hour, or the hours are
            // equal and the start minute is at or past the end minute. For example, 22:00–02:00
            // and 10:30–10:15 both wrap, and so does 10:00–10:00. Seconds are ignored.
            get { return (DailyStartTime.Hour == DailyEndTime.Hour && DailyStartTime.Minute >= DailyEndTime.Minute) || DailyStartTime.Hour > DailyEndTime.Hour; }
        }

        private TimeOfDay GetFirstFireTimeAfterMidnight()
        {
            // This computes the minutes from the start time to midnight, modulo the interval. For
            // example, with start 22:35 and interval 25, there are (1 × 60) + 25 = 85 minutes to
            // midnight, and 85 % 25 = 10, so midnight falls 10 minutes after the last evening
            // slot.
            var timeFromDailyStartTimeToMidnightInMinutes = (((23 - DailyStartTime.Hour) * 60) + (60 - DailyStartTime.Minute)) % RecurrenceIntervalInMinutes;
            // Continuing that example, 25 - 10 = 15, so the first slot after midnight is 00:15. An
            // exact multiple gives 00:00.
            var timeToFireTriggerInMinutes = (RecurrenceIntervalInMinutes - timeFromDailyStartTimeToMidnightInMinutes) % RecurrenceIntervalInMinutes;
            // The offset is split into hours and minutes. The offset is always smaller than the
            // interval, so under the default cap of 60 the hour part is 0.
            var minutesTail = timeToFireTriggerInMinutes % 60;
            var hoursPart = (timeToFireTriggerInMinutes - minutesTail) / 60;
            return new TimeOfDay(hoursPart, minutesTail, 00);
        }
    }
}
