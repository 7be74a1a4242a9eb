/*
 * Describes a minute-based recurrence that can be limited to a daily time window, adding the
 * window flag and its start and end times to the base start time and interval. New instances
 * default the window to 08:00–17:00 today in server local time, converted to UTC. ToModel converts
 * the start time and window to UTC and builds a MinutelySchedule, and equality compares the window
 * by time of day before deferring to the base class.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Web;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;

namespace PririNor.Web.Areas.Reports.Models
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class MinutelyRecurrenceViewModel : RecurrenceBaseViewModel
    {
        #region Properties

        public bool RunsBetweenSetTimes { get; set; }

        public DateTime DailyStartTime { get; set; }

        public DateTime DailyEndTime { get; set; }

        public override string displayString => StringResources.TaskMinutelyRecurrenceDisplayProperty;

        public MinutelyRecurrenceViewModel()
        {
            LoadDefaultTimes();
        }

        public MinutelyRecurrenceViewModel(MinutelySchedule recurrenceModel)
            : base(recurrenceModel)
        {
            RunsBetweenSetTimes = recurrenceModel.RunsBetweenSetTimes;

            if (RunsBetweenSetTimes)
            {
                DailyStartTime = recurrenceModel.DailyStartDateTime;
                DailyEndTime = recurrenceModel.DailyEndDateTime;
            }

            else
            {
                // With no enabled window the model's daily times are ignored and the defaults are
                // loaded instead.
                LoadDefaultTimes();
            }
        }

        /// <summary> Converts the Recurrence View Model to a Recurrence Model </summary>
        /// <param name="clientTimeZoneOffset">The client time zone offset, in minutes.</param>
        /// <returns>MinutelySchedule</returns>
        public override ScheduleBase ToModel(int? clientTimeZoneOffset)
        {
            MinutelySchedule model = null;
            // A missing client offset becomes the server's current offset, for example 120 on a
            // UTC+2 server, so GetStartTimeAsUtc takes its offset path unless StartTime is already
            // UTC.
            clientTimeZoneOffset = clientTimeZoneOffset ?? (int)DateTimeOffset.Now.Offset.TotalMinutes;

            if (RunsBetweenSetTimes)
            {
                DateTime dailyStartTimeUtc = DateUtility.ConvertToUTC(clientTimeZoneOffset, DailyStartTime);
                DateTime dailyEndTimeUtc = DateUtility.ConvertToUTC(clientTimeZoneOffset, DailyEndTime);
                model = new MinutelySchedule(GetStartTimeAsUtc(clientTimeZoneOffset), RecurrenceInterval, RunsBetweenSetTimes, dailyStartTimeUtc, dailyEndTimeUtc);
            }
            else
            {
                model = new MinutelySchedule(GetStartTimeAsUtc(clientTimeZoneOffset), RecurrenceInterval);
            }

            return model;
        }

        public void ConvertDailyTimesToUtc(int? clientTimeZoneOffset)
        {
            // Overwrites both properties in place and, unlike ToModel, passes a null offset
            // through without the server default.
            DailyStartTime = DateUtility.ConvertToUTC(clientTimeZoneOffset, DailyStartTime);
            DailyEndTime = DateUtility.ConvertToUTC(clientTimeZoneOffset, DailyEndTime);
        }

        /// <summary> For new records, the start and end times should be automatically set to 8am and 5pm </summary>
        private void LoadDefaultTimes()
        {
            // The new DateTime has Unspecified kind, which ToUniversalTime treats as local; on a
            // UTC-5 server this gives 13:00 and 22:00 UTC.
            DailyStartTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 8, 0, 0).ToUniversalTime();
            DailyEndTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 17, 0, 0).ToUniversalTime();
        }

        public override bool Equals(object obj)
        {
            // The exact type check makes an hourly and a minutely model with equal values unequal.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            MinutelyRecurrenceViewModel other = (MinutelyRecurrenceViewModel)obj;

            if (RunsBetweenSetTimes != other.RunsBetweenSetTimes)
            {
                return false;
            }

            // Only the time of day is compared, so 08:00 on two different dates counts as equal.
            if (DailyStartTime.TimeOfDay != other.DailyStartTime.TimeOfDay)
            {
                return false;
            }

            if (DailyEndTime.TimeOfDay != other.DailyEndTime.TimeOfDay)
            {
                return false;
            }

            return base.Equals(obj);
        }

        /// <summary>
        /// Hashes the same time-of-day values that Equals compares, so equal instances hash alike.
        /// </summary>
        public override int GetHashCode() =>
            base.GetHashCode() ^
            RunsBetweenSetTimes.GetHashCode() ^
            DailyStartTime.TimeOfDay.GetHashCode() ^
            DailyEndTime.TimeOfDay.GetHashCode();

        #endregion
    }
}
