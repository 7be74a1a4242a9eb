/*
 * Describes an hourly recurrence by reusing the minutely view model's fields, constructor and
 * equality, changing only the display caption and building an HourlySchedule. When no client
 * offset is given, ToModel falls back to the server's current UTC offset in minutes before
 * converting the start time and the daily window.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;
using PririNor.Web.Areas.Reports.Models;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;

namespace PririNor.Web.Areas.Reports.Models
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class HourlyRecurrenceViewModel : MinutelyRecurrenceViewModel
    {
        #region Properties
        public override string displayString { get { return StringResources.TaskHourlyRecurrenceDisplayProperty; } }
        public HourlyRecurrenceViewModel() : base() { }

        public HourlyRecurrenceViewModel(HourlySchedule recurrenceModel) : base(recurrenceModel) { }

        public override ScheduleBase ToModel(int? clientTimeZoneOffset)
        {
            HourlySchedule model = null;
            clientTimeZoneOffset = clientTimeZoneOffset ?? (int)DateTimeOffset.Now.Offset.TotalMinutes;

            if (RunsBetweenSetTimes)
            {
                DateTime dailyStartTimeUtc = DateUtility.ConvertToUTC(clientTimeZoneOffset, DailyStartTime);
                DateTime dailyEndTimeUtc = DateUtility.ConvertToUTC(clientTimeZoneOffset, DailyEndTime);
                // The window bounds are passed only when the window is enabled; otherwise the
                // shorter constructor is used.
                model = new HourlySchedule(GetStartTimeAsUtc(clientTimeZoneOffset), RecurrenceInterval, RunsBetweenSetTimes, dailyStartTimeUtc, dailyEndTimeUtc);
            }
            else
            {
                model = new HourlySchedule(GetStartTimeAsUtc(clientTimeZoneOffset), RecurrenceInterval);
            }

            return model;
        }

        #endregion
    }
}
