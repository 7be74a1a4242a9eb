/*
 * Holds a weekly schedule as seven day entries for a form, one per weekday, and converts it to and
 * from a WeeklySchedule. Built from a schedule, an entry is selected when its day appears in
 * DayOfWeekValues, and built with no arguments, all seven entries start unselected. ToModel
 * collects the selected entries back into days of the week and adds the UTC start time and
 * interval from the base class. Equality and hashing combine the day entries with the base class's
 * own comparison.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using PririNor.Web.Areas.Reports.Helpers;
using Telrirex.Services.Shared.Models;
using GartaDex.Resources;

namespace PririNor.Web.Areas.Reports.Models
{
    [Obfuscation(Exclude = true)]
    public class WeeklyRecurrenceViewModel : RecurrenceBaseViewModel
    {
        [DaySelected(ErrorMessageResourceType = typeof(StringResources), ErrorMessageResourceName = nameof(StringResources.DaySelectedValidationFailedMessage))]
        public List<RecurrenceDayViewModel> RecurrenceDays { get; set; }

        public override string displayString => StringResources.TaskWeeklyRecurrenceDisplayProperty;
        public WeeklyRecurrenceViewModel()
        {
            RecurrenceDays = LoadModelRecurrenceDays(null);
        }

        public WeeklyRecurrenceViewModel(WeeklySchedule recurrenceModel)
            : base(recurrenceModel)
        {
            // Repeated days in the source collection do not matter, since each entry only checks
            // whether its day is present.
            RecurrenceDays = LoadModelRecurrenceDays(recurrenceModel.DayOfWeekValues);
        }

        /// <summary>
        /// For example, with Monday and Friday selected, the schedule receives the collection
        /// {Monday, Friday}.
        /// </summary>
        public override ScheduleBase ToModel(int? clientTimeZoneOffset)
        {
            var selectedDays = new Collection<DayOfWeek>();

            // If RecurrenceDays has been set to null, an empty day collection is passed to the
            // schedule instead of throwing.
            RecurrenceDays?.ForEach(d =>
            {
                if (d.Selected)
                    selectedDays.Add((DayOfWeek)d.Id);
            });

            // The start time is converted with the client's time zone offset through the base
            // class's GetStartTimeAsUtc.
            return new WeeklySchedule(GetStartTimeAsUtc(clientTimeZoneOffset), RecurrenceInterval, selectedDays);
        }

        private List<RecurrenceDayViewModel> LoadModelRecurrenceDays(ICollection<DayOfWeek> selectedDaysOfWeek)
        {
            // A null collection means no day is selected.
            if (selectedDaysOfWeek == null)
            {
                selectedDaysOfWeek = new List<DayOfWeek>();
            }

            // Each entry's Id equals the numeric DayOfWeek value, from Sunday = 0 to Saturday = 6,
            // and ToModel depends on this when it casts Id back to DayOfWeek.
            return new List<RecurrenceDayViewModel>
            {
                new RecurrenceDayViewModel
                {
                    Id = 0, Name = StringResources.SundayCaption,
                    Selected = selectedDaysOfWeek.Any(d => d == DayOfWeek.Sunday)
                },
                new RecurrenceDayViewModel
                {
                    Id = 1, Name = StringResources.MondayCaption,
                    Selected = selectedDaysOfWeek.Any(d => d == DayOfWeek.Monday)
                },
                new RecurrenceDayViewModel
                {
                    Id = 2, Name = StringResources.TuesdayCaption,
                    Selected = selectedDaysOfWeek.Any(d => d == DayOfWeek.Tuesday)
                },
                new RecurrenceDayViewModel
                {
                    Id = 3, Name = StringResources.WednesdayCaption,
                    Selected = selectedDaysOfWeek.Any(d => d == DayOfWeek.Wednesday)
                },
                new RecurrenceDayViewModel
                {
                    Id = 4, Name = StringResources.ThursdayCaption,
                    Selected = selectedDaysOfWeek.Any(d => d == DayOfWeek.Thursday)
                },
                new RecurrenceDayViewModel
                {
                    Id = 5, Name = StringResources.FridayCaption,
                    Selected = selectedDaysOfWeek.Any(d => d == DayOfWeek.Friday)
                },
                new RecurrenceDayViewModel
                {
                    Id = 6, Name = StringResources.SaturdayCaption,
                    Selected = selectedDaysOfWeek.Any(d => d == DayOfWeek.Saturday)
                },
            };
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (WeeklyRecurrenceViewModel)obj;

            // The count is checked first so that indexing other.RecurrenceDays[i] below cannot go
            // out of range.
            if (RecurrenceDays.Count != other.RecurrenceDays.Count)
            {
                return false;
            }

            // Entries are compared by position, so the same selections in a different order count
            // as unequal.
            if (RecurrenceDays.Where((r, i) => !r.Equals(other.RecurrenceDays[i])).Any())
            {
                return false;
            }

            // After the days match, the result depends on the base class's comparison of the
            // inherited schedule fields.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // The hash XORs the base hash with each day entry's hash, so an empty day list leaves
            // just the base hash.
            var hashCode = 0;

            hashCode ^= base.GetHashCode();

            foreach (var day in RecurrenceDays)
            {
                hashCode ^= day.GetHashCode();
            }

            return hashCode;
        }
    }
}
