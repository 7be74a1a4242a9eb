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

            // Each start is a clock time in the schedule's zone and takes that zone's offset on its
            // own date, so a start past a daylight-saving change keeps the chosen hour.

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
                    .StartAt(new DateTimeOffset(DateTime.SpecifyKind(localStartTime, DateTimeKind.Unspecified), timeZone.GetUtcOffset(DateTime.SpecifyKind(localStartTime, DateTimeKind.Unspecified))))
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
    }
}
