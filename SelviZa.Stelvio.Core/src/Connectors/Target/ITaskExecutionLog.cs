/*
 * Declares a store for execution records. It ensures its metadata tables exist, saves each
 * execution with its task id, query, start and sync times, status and duration, and reads back the
 * last query, sync time or status for a target table. It also saves and reads whole task status
 * responses by task id, and ReplicationStatus classifies each saved execution.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using SelviZa.Stelvio.Core.Replication;

namespace SelviZa.Stelvio.Core.Connectors.Target
{
    public interface ITaskExecutionLog
    {
        Task EnsureMetadataTablesExistAsync(CancellationToken cancellationToken = default);

        Task<Query> GetLastExecutionQueryAsync(string targetTableName, CancellationToken cancellationToken = default);

        /// <summary>
        /// The nullable return type allows for a table that has no sync time to report.
        /// </summary>
        Task<DateTimeOffset?> GetLastExecutionSyncDateTimeAsync(string targetTableName, CancellationToken cancellationToken = default);

        /// <summary>
        /// Also nullable; unlike the query and sync-time lookups, this one takes a task id as well
        /// as the target table name.
        /// </summary>
        Task<ReplicationStatus?> GetLastExecutionStatusAsync(string taskId, string targetTableName, CancellationToken cancellationToken = default);

        Task<RunTaskResponse> GetTaskStatusAsync(string taskId, CancellationToken cancellationToken = default);

        Task SaveExecutionAsync(string taskId, Query query, DateTimeOffset startTime, DateTimeOffset syncDateTime, ReplicationStatus status, TimeSpan duration, CancellationToken cancellationToken = default);

        Task SaveTaskStatusAsync(RunTaskResponse taskStatus, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Status of task execution.
    /// </summary>
    public enum ReplicationStatus
    {
        /// <summary>
        /// Process executed normally.
        /// </summary>
        Ok,
        
        /// <summary>
        /// Generic error occured during process.
        /// </summary>
        GenericError,
        
        /// <summary>
        /// Process has been cancelled.
        /// </summary>
        Cancelled
    }
}
