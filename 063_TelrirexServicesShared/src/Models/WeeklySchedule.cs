namespace Telrirex.Services.Shared.Models
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;
    using Quartz;
    using GartaDex;

    /// <summary>
    /// Schedule that repeats weekly
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "WeeklySchedule", Namespace = DataContracts.SchemaNamespace)]
    public class WeeklySchedule : ScheduleBase
    {
        /// <summary>
        /// Day of week to repeat
        /// </summary>
        [DataMember(Name = "dayOfWeekValues")]
        private Collection<DayOfWeek> myDayOfWeekValues;

        /// <summary>
        /// Day of week to repeat
        /// </summary>
        public Collection<DayOfWeek> DayOfWeekValues => myDayOfWeekValues ?? (myDayOfWeekValues = new Collection<DayOfWeek>());

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="startTime">Scheduled start time</param>
        /// <param name="recurrenceInterval">Number of weeks to recur</param>
        /// <param name="daysOfWeek">Collection of valid DayOfWeek for the schedule to recur</param>
        public WeeklySchedule(DateTime? startTime, int recurrenceInterval, Collection<DayOfWeek> daysOfWeek) : base(startTime, recurrenceInterval) 
        {
            // The list is kept, not copied, so later changes by the caller show up in
            // DayOfWeekValues. A null list is replaced with an empty one on first read.
            myDayOfWeekValues = daysOfWeek;
        }

        /// <summary>
        /// Produces the trigger set for this schedule
        /// </summary>
        /// <param name="identitySeed">Seed to add to the trigger identity that forms the unique name for the trigger</param>
        /// <param name="timeZone">Time zone of the schedule</param>
        /// <returns>Collection of zero or more valid schedule trigger</returns>
        public override ISet<ITrigger> GetTriggers(string identitySeed, TimeZoneInfo timeZone)
        {
            // A set is returned, so an empty DayOfWeekValues yields zero triggers and never fails.
            var triggers = new HashSet<ITrigger>();
            
            // Generate a new local start time for each of the weekly recurrence days
            var startTime = TimeZoneInfo.ConvertTimeFromUtc(StartTime.Value, timeZone);
            // All triggers share one builder, so each one recurs every RecurrenceInterval weeks
            // from its own start time.
            var cronSchedule = GetSchedule(timeZone);
            var localStartTimes = new List<DateTime>();
            foreach (var dayOfWeek in DayOfWeekValues)
            {
                // Each chosen day gets its own start time; a day listed twice yields two triggers
                // with the same start.
                localStartTimes.Add(startTime.GetNextWeekDay(dayOfWeek));
            }
            // Sorting makes the identity suffix follow time order, so the earliest day gets suffix
            // 0.
            localStartTimes.Sort((a,b) => a.CompareTo(b)); // Ascending sort

            // Adjust any next start time to be adjusted to better align with the daylight savings threshold time in order to "pre-shift" the daylight savings factor over to the calculation for the next start time
            // If we don't do this the quartz trigger that is created for the next start time may miss it's scheduled execution time
            localStartTimes = AdjustStartTimesForDaylightSavings(localStartTimes, timeZone);

            // Add a trigger for each of the next start times for each of the week day to recurr on the any specified interval
            int i = 0;
            // The index suffix keeps identities unique within one seed; callers must use a
            // different seed per schedule.
            foreach (var localStartTime in localStartTimes)
            {
                var weeklyTrigger = TriggerBuilder.Create()
                    .WithIdentity($"{identitySeed}-{i}")
                    .WithDescription(localStartTime.DayOfWeek.ToString())
                    .WithSchedule(cronSchedule)
                    .StartAt(localStartTime)
                    .Build();
                triggers.Add(weeklyTrigger);
                i++;
            }
            
            return triggers;
        }

        /// <summary>
        /// Gets a schedule for this schedule
        /// </summary>
        /// <param name="timeZone">Time zone of the schedule</param>
        /// <returns>Quartz schedule builder object</returns>
        private IScheduleBuilder GetSchedule(TimeZoneInfo timeZone)
        {
            // An interval of zero or less falls back to one week rather than making an invalid
            // builder.
            return CalendarIntervalScheduleBuilder.Create()
                .WithIntervalInWeeks(RecurrenceInterval > 0 ? RecurrenceInterval : 1)
                .PreserveHourOfDayAcrossDaylightSavings(true) // Keeps the trigger in sync with daylight savings changes
                .InTimeZone(timeZone)
                .WithMisfireHandlingInstructionDoNothing(); // Children will be scheduled on update schedule event
        }

        /// <summary>
        /// Returns the collection of possibly adjusted start times based on daylight savings time threshold
        /// </summary>
        /// <param name="startTimes">Collection of next start times</param>
        /// <param name="timeZone">Local time zone</param>
        /// <returns>Collection of possibly adjusted start times</returns>
        private List<DateTime> AdjustStartTimesForDaylightSavings(List<DateTime> startTimes, TimeZoneInfo timeZone)
        {
           // Each start time is moved by the offset gap between now and that date. For example,
           // with now at UTC+1 and a start at UTC+2, the start moves back one hour.
           return startTimes.Select(startTime =>
            {
                // DateTime.Now is the machine's clock, so the result depends on when and where
                // this runs.
                var utcOffsetNow = timeZone.GetUtcOffset(DateTime.Now);
                var utcOffsetStartTime = timeZone.GetUtcOffset(startTime);
                return startTime.Add(utcOffsetNow - utcOffsetStartTime);
            }).ToList();
        }
    }
}
