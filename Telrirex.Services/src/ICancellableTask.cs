using System.Threading;

namespace Telrirex.Services
{
    /// <summary>
    /// Represents a task that can be cancelled.
    /// </summary>
    internal interface ICancellableTask
    {
        /// <summary>
        /// The Id of the task that is being cancelled. Used to remove the task from the existing list of running tasks.
        /// </summary>
        long TaskId { get; }

        /// <summary>
        /// Sets the <see cref="CancellationToken"/> that the cancellable task needs to check.
        /// </summary>
        CancellationToken CancellationToken { set; }

        /// <summary>
        /// The type of task that can be retrieved by the client.
        /// </summary>
        TaskType Type { get; }

        /// <summary>
        /// Runs the given task.
        /// </summary>
        void Run();
    }
}
