/*
 * Holds the schedule of a task as editable texts, counts and checkable calendar items, and reads
 * it back from an existing trigger. InitializeTask maps the trigger onto these fields and folds
 * RunMonthlyDOW into RunMonthly. The Convert and AddDays helpers turn the checked items into the
 * scheduler's collections, and BuildCommand writes nothing. Each calendar item is watched from
 * construction until Dispose, so checking one refreshes both display texts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using GartaDex.Resources;
using Telrirex.Framework;
using Telrirex.Scheduler.Interop.V1;

namespace Telrirex.Scheduler.ViewModels
{
   /// <summary>
   /// Third wizard page: when the task runs. Dates and times are texts in the current culture;
   /// the day, week-day and month pickers bind to the calendar items, whose checked ones the
   /// display values list. Monthly runs on days of the month, or (ShowRbDaysOfMonthWeek off) on
   /// week days of one week of the month.
   /// </summary>
   internal class ScheduleStepViewModel : SchedulerStepViewModel, IDisposable
   {
      private TriggerTypeViewModel myRecurrence;
      private string myDate;
      private string myTime;
      /// <summary>
      /// Intervals start at 1 and the idle wait at 10 minutes; InitializeTask keeps both intervals
      /// at 1 or more.
      /// </summary>
      private int myDaysBetweenRuns = 1;
      private int myWeeksBetweenRuns = 1;
      private int myMinutesToWait = 10;
      private bool myShowRbDaysOfMonthWeek = true;
      private WeeksOfTheMonthViewModel myWeekOfTheMonth;

      public ScheduleStepViewModel()
         : base(StringResources.ScheduleCaption, StringResources.ScheduleCaption, string.Empty)
      {
         var format = CultureInfo.CurrentCulture.DateTimeFormat;

         // RunMonthlyDOW has no entry; it shows as RunMonthly with ShowRbDaysOfMonthWeek off.
         RecurrenceTypes = new[] { TriggerType.RunOnce, TriggerType.RunDaily, TriggerType.RunWeekly, TriggerType.RunMonthly, TriggerType.OnIdle, TriggerType.OnSystemStart, TriggerType.OnLogon }
            .Select(t => new TriggerTypeViewModel(t)).ToList();
         WeeksOfTheMonth = Enum.GetValues(typeof(WeeksOfTheMonth)).Cast<WeeksOfTheMonth>().Select(w => new WeeksOfTheMonthViewModel(w)).ToList();
         // Week days use indexes 0 to 6 in the culture's DayNames order, months use 1 to 12 and
         // days of the month 1 to 31; these indexes are what the collections below store.
         DaysOfTheWeek = Enumerable.Range(0, 7).Select(i => new CalendarItemViewModel(i, format.DayNames[i], format.AbbreviatedDayNames[i])).ToList();
         Months = Enumerable.Range(1, 12).Select(i => new CalendarItemViewModel(i, format.MonthNames[i - 1], true)).ToList();
         DaysOfMonth = Enumerable.Range(1, 31).Select(i => new CalendarItemViewModel(i)).ToList();

         foreach (var item in DaysOfTheWeek.Concat(Months).Concat(DaysOfMonth))
         {
            item.PropertyChanged += CalendarItem_PropertyChanged;
         }

         // Index 1 makes daily runs the default.
         myRecurrence = RecurrenceTypes[1];
         // The start is one hour ahead, with the time cut to the full hour. At 14:37 the time
         // reads 15:00 in the culture's short format; at 23:20 the date moves to the next day and
         // the time reads 00:00.
         var start = DateTime.Now.AddHours(1);
         myDate = start.ToString("d");
         myTime = new DateTime(start.Year, start.Month, start.Day, start.Hour, 0, 0).ToString("t");
      }

      public List<TriggerTypeViewModel> RecurrenceTypes { get; }
      public List<WeeksOfTheMonthViewModel> WeeksOfTheMonth { get; }
      public List<CalendarItemViewModel> DaysOfTheWeek { get; }
      public List<CalendarItemViewModel> Months { get; }
      public List<CalendarItemViewModel> DaysOfMonth { get; }

      public TriggerTypeViewModel Recurrence
      {
         get { return myRecurrence; }
         set { SetProperty(ref myRecurrence, value); }
      }

      public string Date
      {
         get { return myDate; }
         set { SetProperty(ref myDate, value); }
      }

      public string Time
      {
         get { return myTime; }
         set { SetProperty(ref myTime, value); }
      }

      public int DaysBetweenRuns
      {
         get { return myDaysBetweenRuns; }
         set { SetProperty(ref myDaysBetweenRuns, value); }
      }

      public int WeeksBetweenRuns
      {
         get { return myWeeksBetweenRuns; }
         set { SetProperty(ref myWeeksBetweenRuns, value); }
      }

      public int MinutesToWait
      {
         get { return myMinutesToWait; }
         set { SetProperty(ref myMinutesToWait, value); }
      }

      public bool ShowRbDaysOfMonthWeek
      {
         get { return myShowRbDaysOfMonthWeek; }
         set { SetProperty(ref myShowRbDaysOfMonthWeek, value); }
      }

      public WeeksOfTheMonthViewModel WeekOfTheMonth
      {
         get { return myWeekOfTheMonth; }
         set { SetProperty(ref myWeekOfTheMonth, value); }
      }

      /// <summary>
      /// Joins the checked items in list order with ", ", and is empty when none is checked.
      /// </summary>
      public string SelectedDaysOfTheWeekDisplayValue => string.Join(", ", DaysOfTheWeek.Where(d => d.IsChecked).Select(d => d.AbbreviatedDisplayName));

      public string SelectedDaysOfMonthDisplayValue => string.Join(", ", DaysOfMonth.Where(d => d.IsChecked).Select(d => d.DisplayName));

      public MonthCollection ConvertSelectedMonthsToCollection()
      {
         var months = new MonthCollection();
         foreach (var month in Months.Where(m => m.IsChecked))
         {
            months.Add(month.Index);
         }
         return months;
      }

      public MonthDaysCollection ConvertSelectDaysOfMonthToCollection()
      {
         var days = new MonthDaysCollection();
         foreach (var day in DaysOfMonth.Where(d => d.IsChecked))
         {
            // Days are stored as the unsigned numbers 1 to 31.
            days.Add((uint)day.Index);
         }
         return days;
      }

      public WeekDayCollection AddDaysToWeeklySchedule()
      {
         var days = new WeekDayCollection();
         foreach (var day in DaysOfTheWeek.Where(d => d.IsChecked))
         {
            // Each day becomes one bit: index 0 gives 1, index 2 gives 4 and index 6 gives 64.
            // InitializeTask tests the same bits, so checked days survive a round trip.
            days.Add((WeekDays)(1 << day.Index));
         }
         return days;
      }

      /// <summary>
      /// The schedule is the task's trigger, not part of the command line.
      /// </summary>
      public override void BuildCommand(AutoPilotCommand command)
      {
      }

      public override void InitializeTask(AutoPilotCommand command, TaskInfo taskInfo)
      {
         var trigger = taskInfo.TriggerInfo;
         // Without a trigger the page keeps its defaults.
         if (trigger == null)
         {
            return;
         }

         var type = trigger.Type == TriggerType.RunMonthlyDOW ? TriggerType.RunMonthly : trigger.Type;
         // A type not in RecurrenceTypes keeps the current recurrence.
         Recurrence = RecurrenceTypes.FirstOrDefault(r => r.Type == type) ?? Recurrence;
         ShowRbDaysOfMonthWeek = trigger.Type != TriggerType.RunMonthlyDOW;
         Date = trigger.StartDateTime.ToString("d");
         Time = trigger.StartDateTime.ToString("t");
         // A stored interval of 0 shows as 1.
         DaysBetweenRuns = Math.Max(trigger.DaysInterval, 1);
         WeeksBetweenRuns = Math.Max(trigger.WeeksInterval, 1);
         MinutesToWait = trigger.IdleMinutes;
         // Null when no week of the month matches the trigger's Weeks.
         WeekOfTheMonth = WeeksOfTheMonth.FirstOrDefault(w => w.Week == trigger.Weeks);

         foreach (var day in DaysOfTheWeek)
         {
            day.IsChecked = trigger.WeekDays != null && trigger.WeekDays.Contains((WeekDays)(1 << day.Index));
         }
         foreach (var month in Months)
         {
            // A trigger without a month list checks all twelve months, while a missing week-day or
            // day-of-month list leaves all of those unchecked.
            month.IsChecked = trigger.Months == null || trigger.Months.Contains(month.Index);
         }
         foreach (var day in DaysOfMonth)
         {
            day.IsChecked = trigger.MonthDays != null && trigger.MonthDays.Contains((uint)day.Index);
         }
      }

      public void Dispose()
      {
         // Detaches the same items the constructor watched, so the page no longer raises display
         // changes for them.
         foreach (var item in DaysOfTheWeek.Concat(Months).Concat(DaysOfMonth))
         {
            item.PropertyChanged -= CalendarItem_PropertyChanged;
         }
      }

      private void CalendarItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         // Any property change on any calendar item, months included, raises both display texts,
         // whichever list the item belongs to.
         OnPropertyChanged(nameof(SelectedDaysOfTheWeekDisplayValue));
         OnPropertyChanged(nameof(SelectedDaysOfMonthDisplayValue));
      }
   }
}
