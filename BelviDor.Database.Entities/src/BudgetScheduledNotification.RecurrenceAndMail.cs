/*
 * Holds one scheduled mail notification for a budget: whether it is enabled, its last and next run
 * times, recurrence text and type, error status, mail subject and body, and repeat settings,
 * linked to its budget by BudgetId and the Budget navigation.
 */
namespace BelviDor.Database.Entities
{
    using System;
    
    public class BudgetScheduledNotification
    {
        public long Id { get; set; }
        public long BudgetId { get; set; }
        public bool Enabled { get; set; }
        public Nullable<System.DateTime> LastRunTime { get; set; }
        public Nullable<System.DateTime> NextRunTime { get; set; }
        public string Recurrence { get; set; }
        public int RecurrenceTypeId { get; set; }
        public short ErrorStatus { get; set; }
        public string EmailSubject { get; set; }
        public string EmailBody { get; set; }
        public int NotificationTypeId { get; set; }
        public int NotificationTypeInterval { get; set; }
        public bool Repeat { get; set; }
        /// <summary>
        /// Nullable, so a row can have Repeat set with no frequency value, and readers must handle
        /// null.
        /// </summary>
        public Nullable<int> RepeatFrequency { get; set; }
        public string TimeZone { get; set; }
    
        public virtual BudgetEntity Budget { get; set; }
    }
}
