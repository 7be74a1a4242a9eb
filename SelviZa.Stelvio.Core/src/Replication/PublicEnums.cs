/*
 * Defines public enums for schedule units, replicate mode, sort order and query replicate mode,
 * where QueryReplicateMode offers Default beside Rebuild.
 */
namespace SelviZa.Stelvio.Core.Replication
{
    public enum ScheduleUnit
    {
        Seconds,
        Hours,
        Weeks
    }

    public enum ReplicateMode
    {
        Rebuild,
        Incremental,
    }

    public enum SortOrder
    {
        Ascending,
        Descending
    }

    public enum QueryReplicateMode
    {
        Default,
        Rebuild,
    }
}
