/*
 * Holds a start time and interval which, on their own, stand for a daily schedule and build a
 * DailySchedule. Derived recurrences reuse its constructors, its UTC conversion of the start time
 * and its equality, and extend ToModel, Equals and GetHashCode with their own fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;

namespace PririNor.Web.Areas.Reports.Models
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class RecurrenceBaseViewModel
    {
        #region Properties

        [Required]
        public DateTime StartTime { get; set; }

        [Required]
        public int RecurrenceInterval { get; set; }

        [Required]
        public virtual string displayString => StringResources.TaskDailyRecurrenceDisplayProperty;

        public RecurrenceBaseViewModel()
        {
            RecurrenceInterval = 1;
            // UtcNow has Utc kind, so GetStartTimeAsUtc returns it unchanged.
            StartTime = DateTime.UtcNow;
        }

        public RecurrenceBaseViewModel(ScheduleBase recurrenceModel)
        {
            if (recurrenceModel == null)
            {
                throw new ArgumentNullException(nameof(recurrenceModel));
            }

            RecurrenceInterval = recurrenceModel.RecurrenceInterval;
            // StartTime on the schedule is nullable, and Value throws InvalidOperationException
            // when it has no value.
            StartTime = recurrenceModel.StartTime.Value;
        }

        /// <summary> Converts the Recurrence View Model to a Recurrence Model per Daily </summary>
        /// <returns>Model</returns>
        public virtual ScheduleBase ToModel(int? clientTimeZoneOffset)
        {
            return new DailySchedule(GetStartTimeAsUtc(clientTimeZoneOffset), RecurrenceInterval);
        }

        /// <summary>
        /// Gets the StartTime, as Utc.
        /// </summary>
        /// <returns>StartTime</returns>
        /// <param name="clientTimeZoneOffset">The client time zone offset, in minutes.</param>
        public DateTime GetStartTimeAsUtc(int? clientTimeZoneOffset)
        {
            // Times already marked UTC are returned as they are, and the offset is ignored for
            // them.
            if(StartTime.Kind == DateTimeKind.Utc)
            {
                return StartTime;
            }

            // With an offset, 10:00 and an offset of 120 become 08:00 marked UTC; without one,
            // ToUniversalTime treats the value as server local time.
            if (clientTimeZoneOffset.HasValue)
            {
                // Convert to utc manually since the time is coming from a browser.
                var startTimeUtc = StartTime.AddMinutes(clientTimeZoneOffset.Value * -1);
                return DateTime.SpecifyKind(startTimeUtc, DateTimeKind.Utc);              
            }

            // Return the server time.
            return StartTime.ToUniversalTime();
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            RecurrenceBaseViewModel other = (RecurrenceBaseViewModel)obj;

            // DateTime equality compares ticks only, so the same clock value with different kinds
            // counts as equal.
            if (StartTime != other.StartTime)
            {
                return false;
            }

            if (RecurrenceInterval != other.RecurrenceInterval)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode() =>
            0 ^
            StartTime.GetHashCode() ^
            RecurrenceInterval.GetHashCode();
        #endregion
    }
}
