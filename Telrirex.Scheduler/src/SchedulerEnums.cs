/*
 * Sort directions and the messages a scheduler can send.
 */
namespace Telrirex.Scheduler
{
    public enum SortType
    {
        None,
        Ascending,
        Descending
    }

    public enum SchedulerMessage
    {
        GetActiveWorkbookName,
        SchedulerClosing
    }
}
