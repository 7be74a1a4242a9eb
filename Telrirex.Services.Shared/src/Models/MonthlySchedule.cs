/*
 * Turns a monthly schedule into Quartz triggers in one of two modes. SpecificDay finds the local
 * date for RecurrenceDay in the start month, moves it forward by whole month intervals until it is
 * in the future, and pairs it with a calendar-interval schedule that repeats every
 * RecurrenceInterval months in the given zone. LiteralDay builds a seven-field cron text from the
 * start's local time of day, the month interval and the ordinal and day-of-week choices, then
 * wraps it in a cron trigger. Both helpers read StartTime.Value, which GetTriggers fills first
 * when it is missing. The returned set holds at most one trigger, and is empty for any other
 * MonthlyScheduleType.
 */
namespace Telrirex.Services.Shared.Models
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Text;
    using Quartz;
    using Quartz.Impl.Triggers;

    [Obfuscation(Exclude = true)]
    [DataContract(Name = "MonthlySchedule", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    public class MonthlySchedule : ScheduleBase
        {
        /// <summary>
        /// Cron tokens that GetScheduleLiteralDay and BuildCronExpression join into the expression
        /// text; they are protected so derived classes that override GetScheduleLiteralDay can
        /// reuse them.
        /// </summary>
        protected const string One = "1";
        protected const string Slash = @"/";
        protected const string Space = @" ";
        protected const string Asterisk = "*";
        protected const string Octothorpe = "#";
        protected const string QuestionMark = "?";
        protected const string W = "W";
        protected const string L = "L";

        /// <summary>
        /// Only SpecificDay mode reads this; values above the month length are clamped, but zero or
        /// negative values reach the DateTime constructor and throw ArgumentOutOfRangeException.
        /// </summary>
        [DataMember]
        public int RecurrenceDay { get; set; }

        /// <summary>
        /// Only LiteralDay mode reads this; its integer value is written into the cron text as a
        /// day number or as the index after "#".
        /// </summary>
        [DataMember]
        public ScheduledTaskDayOfWeekFrequencyType FrequencyType { get; set; }

        [DataMember]
        public ScheduledTaskDayOfWeekType DayOfWeekType { get; set; }

        [DataMember]
        public MonthlyScheduleType MonthlyScheduleType { get; set; }

        public MonthlySchedule(DateTime? startTime, int recurrenceInterval) : base(startTime, recurrenceInterval)
        {
        }

        public override ISet<ITrigger> GetTriggers(string identitySeed, TimeZoneInfo timeZone)
            {
            // A missing start time defaults to now, and is written back to the schedule.
            if (!StartTime.HasValue) StartTime = DateTime.UtcNow;

            var result = new HashSet<ITrigger>();

            if (MonthlyScheduleType == MonthlyScheduleType.SpecificDay)
                {
                // The builder repeats by months from the trigger's start, so the first fire time
                // chosen below fixes the day and time of every later fire.
                var builder = GetSchedule(timeZone);
                // RecurrenceDay is limited to the last day of the start month.
                var localDay = GetScheduleSpecificDay(timeZone);
                // The offset is taken for the target date itself, so a daylight-saving change
                // between now and that date is reflected in the UTC result.
                var specificDay = new DateTimeOffset(localDay, timeZone.GetUtcOffset(localDay)).UtcDateTime;

                // A time not yet after now is moved ahead by whole recurrence intervals.
                var interval = RecurrenceInterval > 0 ? RecurrenceInterval : 1;
                // Each step adds interval times step months to the original localDay rather than
                // to the previous result, so month-end clamping does not build up. For example,
                // with day 31 and an interval of 1, a 30-day month gives day 30 and the next
                // 31-day month gives 31 again, not 30.
                for (var step = 1; specificDay <= DateTime.UtcNow; step++)
                    {
                    var nextDay = localDay.AddMonths(interval * step);
                    specificDay = new DateTimeOffset(nextDay, timeZone.GetUtcOffset(nextDay)).UtcDateTime;
                    }

                // The identity suffix here is " -1" with a space, unlike the "-1" used by the cron
                // trigger below.
                var specificDayTrigger = TriggerBuilder.Create()
                    .WithIdentity(identitySeed + " -1")
                    .StartAt(specificDay)
                    .WithDescription(specificDay.ToString())
                    .WithSchedule(builder)
                    .Build();

                result.Add(specificDayTrigger);
                }

            if (MonthlyScheduleType == MonthlyScheduleType.LiteralDay)
                {
                var expression = GetScheduleLiteralDay(timeZone);

                // The cast to DateTimeOffset follows StartTime's Kind, so an unspecified or local
                // value is read with the machine's local offset; cron fires happen only on matches
                // at or after this start.
                var cronTrigger = new CronTriggerImpl
                {
                CronExpression = expression,
                Name = identitySeed + "-1",
                Description = expression.ToString(),
                StartTimeUtc = (DateTimeOffset)StartTime.Value,
                MisfireInstruction = MisfireInstruction.CronTrigger.DoNothing
            };

                result.Add(cronTrigger);
                }

            return result;
        }

        /// <summary>
        /// Treats StartTime as UTC and shifts it by the zone's offset now, not the offset on the
        /// start date, to get local wall-clock time. It then keeps that year, month and time and
        /// swaps in the day. For example, a 14:30 start in a zone at +2 gives 16:30 local. The
        /// result has Unspecified kind and is read as zone-local by the caller.
        /// </summary>
        private DateTime GetScheduleSpecificDay(TimeZoneInfo timeZone)
        {
            var offset = timeZone.GetUtcOffset(DateTime.UtcNow);
            var startTimeWithOffset = StartTime.Value.Add(offset);

            var seconds = startTimeWithOffset.Second;
            var minutes = startTimeWithOffset.Minute;
            var hours = startTimeWithOffset.Hour;
            var month = startTimeWithOffset.Month;
            var day = Math.Min(RecurrenceDay, DateTime.DaysInMonth(startTimeWithOffset.Year, month));

            return new DateTime(startTimeWithOffset.Year, month, day, hours, minutes, seconds);
        }

        /// <summary>
        /// Uses the same current-offset shift as GetScheduleSpecificDay, so the cron hour, minute
        /// and second are local wall time, and the expression is also given timeZone so it is
        /// evaluated in that zone. Because the method is virtual, a subclass can replace the whole
        /// expression.
        /// </summary>
        protected virtual CronExpression GetScheduleLiteralDay(TimeZoneInfo timeZone)
            {
            var offset = timeZone.GetUtcOffset(DateTime.UtcNow);
            var startTimeWithOffset = StartTime.Value.Add(offset);

            var seconds = startTimeWithOffset.Second.ToString();
            var minutes = startTimeWithOffset.Minute.ToString();
            var hours = startTimeWithOffset.Hour.ToString();
            var dayOfMonth = QuestionMark;
            // Month field "1/N" fires every N months starting in January; for example an interval
            // of 3 gives "1/3".
            var month = One + Slash + Convert.ToString(RecurrenceInterval);
            var dayOfWeek = QuestionMark;

            // Outer choice is the ordinal and inner choice is the kind of day; each case sets just
            // one of the two day fields.
            switch (FrequencyType)
                {
                case ScheduledTaskDayOfWeekFrequencyType.First:
                case ScheduledTaskDayOfWeekFrequencyType.Second:
                case ScheduledTaskDayOfWeekFrequencyType.Third:
                case ScheduledTaskDayOfWeekFrequencyType.Fourth:
                    switch (DayOfWeekType)
                        {
                        case ScheduledTaskDayOfWeekType.Day:
                            // For a plain day, the ordinal becomes the day of month; Second gives
                            // day 2.
                            dayOfMonth = Convert.ToString((int)FrequencyType);
                            break;
                        case ScheduledTaskDayOfWeekType.Weekday:
                            // "W" picks the weekday nearest that day of month, for example "3W".
                            dayOfMonth = Convert.ToString((int)FrequencyType) + W;
                            break;
                        case ScheduledTaskDayOfWeekType.Sunday:
                        case ScheduledTaskDayOfWeekType.Monday:
                        case ScheduledTaskDayOfWeekType.Tuesday:
                        case ScheduledTaskDayOfWeekType.Wednesday:
                        case ScheduledTaskDayOfWeekType.Thursday:
                        case ScheduledTaskDayOfWeekType.Friday:
                        case ScheduledTaskDayOfWeekType.Saturday:
                            // Cron days of week count Sunday as 1, so the enum value is shifted by
                            // one; the second Monday becomes "2#2" if Sunday is zero in the enum.
                            dayOfWeek = Convert.ToString((int)DayOfWeekType + 1) + Octothorpe +
                                        Convert.ToString((int)FrequencyType);
                            break;
                        }

                    break;
                case ScheduledTaskDayOfWeekFrequencyType.Last:
                    switch (DayOfWeekType)
                        {
                        case ScheduledTaskDayOfWeekType.Day:
                            // "L" is the last day of the month, "LW" the last weekday, and "nL"
                            // the last given weekday.
                            dayOfMonth = L;
                            break;
                        case ScheduledTaskDayOfWeekType.Weekday:
                            dayOfMonth = L + W;
                            break;
                        case ScheduledTaskDayOfWeekType.Sunday:
                        case ScheduledTaskDayOfWeekType.Monday:
                        case ScheduledTaskDayOfWeekType.Tuesday:
                        case ScheduledTaskDayOfWeekType.Wednesday:
                        case ScheduledTaskDayOfWeekType.Thursday:
                        case ScheduledTaskDayOfWeekType.Friday:
                        case ScheduledTaskDayOfWeekType.Saturday:
                            dayOfWeek = Convert.ToString((int)DayOfWeekType + 1) + L;
                            break;
                        }

                    break;
                }

            // Exactly one of day-of-month and day-of-week is set and the other stays "?", as
            // Quartz cron requires.
            return BuildCronExpression(seconds, minutes, hours,
                dayOfMonth, month, dayOfWeek, Asterisk, timeZone);
        }

        /// <summary>
        /// Zero or negative intervals fall back to one month; preserving the hour of day keeps the
        /// local fire time fixed across daylight-saving changes instead of drifting by an hour.
        /// </summary>
        private IScheduleBuilder GetSchedule(TimeZoneInfo timeZone)
        {
            return CalendarIntervalScheduleBuilder.Create()
                .WithIntervalInMonths(RecurrenceInterval > 0 ? RecurrenceInterval : 1)
                .PreserveHourOfDayAcrossDaylightSavings(true)
                .InTimeZone(timeZone)
                .WithMisfireHandlingInstructionDoNothing();
        }

        /// <summary>
        /// Joins the seven fields with single spaces, with year "*" from the caller meaning every
        /// year. The CronExpression constructor parses the text, so an invalid combination fails
        /// here when the triggers are built.
        /// </summary>
        protected CronExpression BuildCronExpression(string seconds, string minutes, string hours, string dayOfMonth,
            string month, string dayOfWeek, string year, TimeZoneInfo timeZone)
            {
            var builder = new StringBuilder();
            builder.Append(seconds);
            builder.Append(Space);
            builder.Append(minutes);
            builder.Append(Space);
            builder.Append(hours);
            builder.Append(Space);
            builder.Append(dayOfMonth);
            builder.Append(Space);
            builder.Append(month);
            builder.Append(Space);
            builder.Append(dayOfWeek);
            builder.Append(Space);
            builder.Append(year);
            // Field order is seconds, minutes, hours, day of month, month, day of week, year.
            return new CronExpression(builder.ToString()) {TimeZone = timeZone};
        }
        }
}
