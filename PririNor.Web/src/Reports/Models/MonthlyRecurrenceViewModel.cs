/*
 * Describes a monthly recurrence that runs either on a numbered day of the month or on a day
 * picked by position and kind, such as the first weekday or last Friday. The choice is stored as
 * integer ids, and two lists of id and caption pairs, built from the day-kind and position enums,
 * feed selection controls. Both constructors fill the lists, then set the ids and put fixed
 * defaults into whichever fields the chosen schedule type does not use. ToModel casts the ids back
 * to enums for a MonthlySchedule, and equality covers the four ids plus the base start time and
 * interval.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;

namespace PririNor.Web.Areas.Reports.Models
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class MonthlyRecurrenceViewModel : RecurrenceBaseViewModel
    {
        #region Properties

        /// <summary>
        /// Day of the month, used only by the SpecificDay schedule type.
        /// </summary>
        public int RecurrenceDayId { get; set; }

        /// <summary>
        /// Position within the month, such as first or last, used by the LiteralDay schedule type.
        /// </summary>
        public int DayOfWeekFrequencyTypeId { get; set; }

        /// <summary>
        /// Kind of day counted, such as any day, a weekday or a named weekday, used by LiteralDay.
        /// </summary>
        public int DayOfWeekTypeId { get; set; }

        public int MonthlyScheduleTypeId { get; set; }

        public List<MonthlyTaskDayType> MonthlyTaskDayTypes { get; private set; }

        public List<MonthlyFrequencyType> MonthlyFrequencyTypes { get; private set; }

        public override string displayString => StringResources.TaskMonthlyRecurrenceDisplayProperty;

        public class MonthlyTaskDayType
        {
            public int Id { get; set; }

            public string Name { get; set; }
        }

        public class MonthlyFrequencyType
        {
            public int Id { get; set; }

            public string Name { get; set; }
        }

        public MonthlyRecurrenceViewModel()
        {
            LoadCollections();

            // New schedules default to day 1 on a specific day, with first and day preset for the
            // literal choice.
            RecurrenceDayId = 1;
            DayOfWeekFrequencyTypeId = (int)ScheduledTaskDayOfWeekFrequencyType.First;
            DayOfWeekTypeId = (int)ScheduledTaskDayOfWeekType.Day;
            MonthlyScheduleTypeId = (int)MonthlyScheduleType.SpecificDay;
        }

        public MonthlyRecurrenceViewModel(MonthlySchedule recurrenceModel)
            : base(recurrenceModel)
        {
            LoadCollections();

            MonthlyScheduleTypeId = (int)recurrenceModel.MonthlyScheduleType;
            // Fields the model's schedule type does not use get defaults: a SpecificDay model on
            // the 15th yields RecurrenceDayId 15 with First and Day, while a LiteralDay model
            // yields RecurrenceDayId 1.
            RecurrenceDayId = recurrenceModel.MonthlyScheduleType == MonthlyScheduleType.SpecificDay ? recurrenceModel.RecurrenceDay : 1;
            DayOfWeekFrequencyTypeId = recurrenceModel.MonthlyScheduleType == MonthlyScheduleType.LiteralDay ? (int)recurrenceModel.FrequencyType : (int)ScheduledTaskDayOfWeekFrequencyType.First;
            DayOfWeekTypeId = recurrenceModel.MonthlyScheduleType == MonthlyScheduleType.LiteralDay ? (int)recurrenceModel.DayOfWeekType : (int)ScheduledTaskDayOfWeekType.Day;
        }

        /// <summary> Converts the Recurrence View Model to a Recurrence Model </summary>
        /// <returns>Model</returns>
        public override ScheduleBase ToModel(int? clientTimeZoneOffset)
        {
            // No null offset default is applied here, so GetStartTimeAsUtc falls back to server
            // local time when no offset is passed.
            MonthlySchedule model = new MonthlySchedule(GetStartTimeAsUtc(clientTimeZoneOffset), RecurrenceInterval)
            {
                MonthlyScheduleType = (MonthlyScheduleType)MonthlyScheduleTypeId,
            };

            // Only a SpecificDay schedule keeps the chosen day; LiteralDay with RecurrenceDayId 15
            // sends 1. Day kind and position are copied whatever the type.
            model.RecurrenceDay = model.MonthlyScheduleType == MonthlyScheduleType.SpecificDay ? RecurrenceDayId : 1;
            model.DayOfWeekType = (ScheduledTaskDayOfWeekType)DayOfWeekTypeId;
            model.FrequencyType = (ScheduledTaskDayOfWeekFrequencyType)DayOfWeekFrequencyTypeId;

            return model;
        }

        /// <summary> Used to give flexibility to change how the collection is constructed </summary>
        private void LoadCollections()
        {
            MonthlyTaskDayTypes = LoadModelRecurrenceMonthlyTaskDayTypes();
            MonthlyFrequencyTypes = LoadModelRecurrenceMonthlyTaskFrequencyTypes();
        }

        private List<MonthlyTaskDayType> LoadModelRecurrenceMonthlyTaskDayTypes()
        {
            // Nine entries in display order: any day, weekday, then Monday through Sunday; ids
            // come from the enum, so a selected id maps straight back in ToModel.
            return new List<MonthlyTaskDayType>
            {
                new MonthlyTaskDayType() { Id = (int)ScheduledTaskDayOfWeekType.Day, Name = StringResources.DayCaption },
                new MonthlyTaskDayType() { Id = (int)ScheduledTaskDayOfWeekType.Weekday, Name = StringResources.WeekdayCaption },
                new MonthlyTaskDayType() { Id = (int)ScheduledTaskDayOfWeekType.Monday, Name = StringResources.MondayCaption },
                new MonthlyTaskDayType() { Id = (int)ScheduledTaskDayOfWeekType.Tuesday, Name = StringResources.TuesdayCaption },
                new MonthlyTaskDayType() { Id = (int)ScheduledTaskDayOfWeekType.Wednesday, Name = StringResources.WednesdayCaption },
                new MonthlyTaskDayType() { Id = (int)ScheduledTaskDayOfWeekType.Thursday, Name = StringResources.ThursdayCaption },
                new MonthlyTaskDayType() { Id = (int)ScheduledTaskDayOfWeekType.Friday, Name = StringResources.FridayCaption },
                new MonthlyTaskDayType() { Id = (int)ScheduledTaskDayOfWeekType.Saturday, Name = StringResources.SaturdayCaption },
                new MonthlyTaskDayType() { Id = (int)ScheduledTaskDayOfWeekType.Sunday, Name = StringResources.SundayCaption },
            };
        }

        private List<MonthlyFrequencyType> LoadModelRecurrenceMonthlyTaskFrequencyTypes()
        {
            // Five positions, from first through fourth to last.
            return new List<MonthlyFrequencyType>
            {
                new MonthlyFrequencyType() { Id = (int)ScheduledTaskDayOfWeekFrequencyType.First, Name = StringResources.FirstCaption },
                new MonthlyFrequencyType() { Id = (int)ScheduledTaskDayOfWeekFrequencyType.Second, Name = StringResources.SecondCaption },
                new MonthlyFrequencyType() { Id = (int)ScheduledTaskDayOfWeekFrequencyType.Third, Name = StringResources.ThirdCaption },
                new MonthlyFrequencyType() { Id = (int)ScheduledTaskDayOfWeekFrequencyType.Fourth, Name = StringResources.FourthCaption },
                new MonthlyFrequencyType() { Id = (int)ScheduledTaskDayOfWeekFrequencyType.Last, Name = StringResources.LastCaption }
            };
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            // The option lists are not compared, because both constructors build the same ones.
            MonthlyRecurrenceViewModel other = (MonthlyRecurrenceViewModel)obj;

            if (RecurrenceDayId != other.RecurrenceDayId)
            {
                return false;
            }

            if (DayOfWeekFrequencyTypeId != other.DayOfWeekFrequencyTypeId)
            {
                return false;
            }

            if (DayOfWeekTypeId != other.DayOfWeekTypeId)
            {
                return false;
            }

            if (MonthlyScheduleTypeId != other.MonthlyScheduleTypeId)
            {
                return false;
            }

            return base.Equals(obj);
        }

        public override int GetHashCode() =>
            base.GetHashCode() ^
            RecurrenceDayId.GetHashCode() ^
            DayOfWeekFrequencyTypeId.GetHashCode() ^
            DayOfWeekTypeId.GetHashCode() ^
            MonthlyScheduleTypeId.GetHashCode();

        #endregion
    }
}
