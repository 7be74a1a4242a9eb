using System;
using Telrirex.Scheduler.Interop.V1;

namespace Telrirex.Scheduler
{
    /// <summary>
    /// The schedule of a task, as the wizard builds it and the scheduler's trigger holds it; only
    /// the members of the trigger's Type are read.
    /// </summary>
    internal class TaskTriggerInfo
    {
        public TriggerType Type { get; set; }
        public DateTime StartDateTime { get; set; }
        public int IdleMinutes { get; set; }
        public int DaysInterval { get; set; }
        public int WeeksInterval { get; set; }
        public WeekDayCollection WeekDays { get; set; }
        public MonthDaysCollection MonthDays { get; set; }
        public MonthCollection Months { get; set; }
        public WeeksOfTheMonth Weeks { get; set; }
    }

    /// <summary>
    /// Days of the week as the flags of <see cref="Interop.V1.WeekDays"/>.
    /// </summary>
    public class WeekDayCollection
    {
        public WeekDays Days { get; private set; }

        public WeekDayCollection(WeekDays days)
        {
            Days = days;
        }

        public WeekDayCollection() { }

        public bool Contains(WeekDays day)
        {
            return (Days & day) != 0;
        }

        public void Add(WeekDays day)
        {
            Days = Days | day;
        }
    }
}
