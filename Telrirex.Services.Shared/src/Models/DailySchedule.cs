/*
 * Turns a daily recurrence into one Quartz.NET trigger. GetTriggers names the trigger from the
 * caller's seed and attaches the calendar-interval schedule from GetSchedule, which repeats every
 * RecurrenceInterval days in the given time zone. The trigger starts at StartTime, shifted by the
 * gap between the zone's current UTC offset and its offset at that start time. StartTime must have
 * a value before GetTriggers runs, because it reads StartTime.Value.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using Quartz;

namespace Telrirex.Services.Shared.Models
{
    [Obfuscation(Exclude = true)]
    [DataContract(Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3", Name = "DailySchedule")]
    public class DailySchedule : ScheduleBase
    {
        #region Constructors

        /// <summary>
        /// Both values go straight to ScheduleBase. A null start time is accepted here, but
        /// GetTriggers later needs one.
        /// </summary>
        public DailySchedule(DateTime? startTime, int recurrenceInterval)
            : base(startTime, recurrenceInterval)
        { }

        #endregion

        #region Overrides

        public override ISet<ITrigger> GetTriggers(string identitySeed, TimeZoneInfo timeZone)
        {
            ISet<ITrigger> triggers = new HashSet<ITrigger>();

            // A zero interval is rewritten to 1 on the instance itself, so the change lasts after
            // this call. Negative values are left alone here and handled in GetSchedule.
            if (RecurrenceInterval == 0)
            {
                RecurrenceInterval = 1;
            }

            //Quartz.Net
            TriggerBuilder triggerBuilder = TriggerBuilder.Create();
            // The identity is the seed plus "-1", e.g. the seed "ScheduledTask-42" gives
            // "ScheduledTask-42-1".
            triggerBuilder.WithIdentity(identitySeed + "-1");
            IScheduleBuilder schedule = GetSchedule(timeZone);

            // Adjust start time for daylight savings differences to current time
            triggerBuilder.StartAt(AdjustStartTimeForDaylightSavings(StartTime.Value, timeZone));
            triggerBuilder.WithSchedule(schedule);
            triggers.Add(triggerBuilder.Build());

            return triggers;
        }

        #endregion

        #region Helper methods

        private IScheduleBuilder GetSchedule(TimeZoneInfo timeZone)
        {
            CalendarIntervalScheduleBuilder builder = CalendarIntervalScheduleBuilder.Create();
            // Any value that is not positive falls back to one day, e.g. -3 repeats daily.
            builder.WithIntervalInDays(RecurrenceInterval > 0 ? RecurrenceInterval : 1);
            // Keeps firing at the same wall-clock hour when the zone changes its UTC offset.
            builder.PreserveHourOfDayAcrossDaylightSavings(true);
            builder.InTimeZone(timeZone);
            // Missed firings are skipped, and the trigger waits for its next scheduled time.
            builder.WithMisfireHandlingInstructionDoNothing();

            return builder;
        }

        // Adjust start time for daylight savings differences to current time
        private DateTime AdjustStartTimeForDaylightSavings(DateTime startTime, TimeZoneInfo timeZone)
        {
            // Example: take a zone at UTC-5 in winter and UTC-4 in summer. A January start of
            // 09:00, computed in July, gives diff = -4h - (-5h) = +1h, so the start becomes 10:00.
            // When both offsets match, diff is zero and the time is unchanged.
            TimeSpan currentUtcOffset = timeZone.GetUtcOffset(DateTime.Now);
            TimeSpan schedUtcOffset = timeZone.GetUtcOffset(startTime);
            TimeSpan diff = currentUtcOffset - schedUtcOffset;

            return startTime.Add(diff);
        }

        #endregion
    }
}
