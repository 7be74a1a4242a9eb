/*
 * Holds when a task should run: an interval and unit, the weekdays, a start and optional end, and
 * an exclusion window. A new schedule starts disabled, running every 1 hour, with no days
 * selected.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelviZa.Stelvio.Core.Replication
{
    [DataContract(Namespace = "stelvio")]
    public class Schedule
    {
        private const int INTERVAL_DEFAULT = 1;
        private int _interval;

        public Schedule()
        {
            IsEnabled = false;
            Interval = INTERVAL_DEFAULT;
            Unit = ScheduleUnit.Hours;
            DaysOfWeek = new List<DayOfWeek>();
        }

        [DataMember]
        public List<DayOfWeek> DaysOfWeek { get; }

        [DataMember]
        public int Interval
        {
            // Values of zero or below become 1 both when set and when read. Setting -5 reads back
            // as 1, and a backing field left at 0 because no setter ran also reads as 1.
            get => _interval <= 0 ? INTERVAL_DEFAULT : _interval;
            set => _interval = value <= 0 ? INTERVAL_DEFAULT : value;
        }

        [DataMember]
        public bool IsEnabled { get; set; }

        [DataMember]
        public DateTimeOffset Start { get; set; }

        [DataMember]
        public DateTimeOffset? End { get; set; }

        [DataMember]
        public ScheduleUnit Unit { get; set; }

        [DataMember]
        public (DateTimeOffset? Start, DateTimeOffset? End) ExclusionWindowDateRange { get; set; }
    }
}
