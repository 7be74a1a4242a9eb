/*
 * Per-budget notification setting holding a time in seconds and a due-date offset in days.
 */
namespace BelviDor.Database.Entities
{
    public class BudgetScheduledNotification
    {
        public long BudgetId { get; set; }
        public int NotificationTimeInSeconds { get; set; }
        public int DueDateOffsetInDays { get; set; }
    
        public virtual BudgetEntity Budget { get; set; }
    }
}
