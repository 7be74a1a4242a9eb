/*
 * Runs cancellable work items on the thread pool and keeps one CancellationTokenSource per running
 * item. The sources sit in a dictionary keyed by the item's TaskId and TaskType pair and guarded
 * by Lock. StartTask and StartTasks register a source and start Run, which hands the token to the
 * item, runs it, and, however it ends, disposes and removes the source through CleanupTaskInfo.
 * CancelTask signals a key's source, and ContainsTask reports whether a key is still registered.
 * TryRunBlockingTask uses ContainsTask to wait out an item already running rather than start it
 * twice, and a key becomes reusable once its earlier run has been cleaned up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Telrirex.Services
{
    /// <summary>
    /// Runs cancellable tasks and tracks their cancellation tokens.
    /// </summary>
    internal static class TaskManager
    {
        #region Fields
        private static readonly object Lock = new object();
        private static Dictionary<Tuple<long, TaskType>, CancellationTokenSource> myCancellationTokens = new Dictionary<Tuple<long, TaskType>, CancellationTokenSource>();
        #endregion

        #region Properties
        private static Dictionary<Tuple<long, TaskType>, CancellationTokenSource> CancellationTokens
        {
            get
            {
                return myCancellationTokens;
            }
        }
        #endregion

        #region Functions
        public static Task StartTask(ICancellableTask task)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            Task currentTask = null;
            lock (Lock)
            {
                // The same TaskId may run under different TaskType values; only the pair must be
                // unique.
                Tuple<long, TaskType> taskKey = new Tuple<long, TaskType>(task.TaskId, task.Type);
                if (CancellationTokens.ContainsKey(taskKey))
                {
                    throw new InvalidOperationException("Task ID is already in use.");
                }
                
                CancellationTokenSource taskCancelTokenSource = new CancellationTokenSource();
                CancellationTokens.Add(taskKey, taskCancelTokenSource);
                // The key is added before the work starts, so Run's cleanup always finds it once
                // it gets the lock.
                currentTask = Task.Run(() => Run(task, taskCancelTokenSource.Token));
            }

            return currentTask;
        }

        public static void StartTasks(IEnumerable<ICancellableTask> tasks, Action<ICancellableTask> callback = null)
        {
            if (tasks == null)
            {
                throw new ArgumentNullException(nameof(tasks));
            }

            lock (Lock)
            {
                // Both checks run before anything is added, so a rejected batch registers no task.
                if (tasks.Any(t => CancellationTokens.ContainsKey(new Tuple<long, TaskType>(t.TaskId, t.Type))))
                {
                    throw new InvalidOperationException("Task ID is already in use.");
                }

                // Duplicates within the batch are found by counting matches for each item; ids
                // (1,A), (1,A), (2,A) give a count of 2 for the first and throw.
                if (tasks.Any(t => tasks.Count(t2 => new Tuple<long, TaskType>(t.TaskId, t.Type).Equals(new Tuple<long, TaskType>(t2.TaskId, t2.Type))) > 1))
                {
                    throw new InvalidOperationException("Some tasks share the same ID.");
                }

                foreach (ICancellableTask task in tasks)
                {
                    CancellationTokenSource taskCancelTokenSource = new CancellationTokenSource();
                    CancellationTokens.Add(new Tuple<long, TaskType>(task.TaskId, task.Type), taskCancelTokenSource);
                    if (callback != null)
                    {
                        // ContinueWith has no condition here, so the callback runs whether Run
                        // finished normally, was cancelled or threw.
                        Task.Run(() => Run(task, taskCancelTokenSource.Token))
                            .ContinueWith(t => callback(task));
                    }
                    else
                    {
                        Task.Run(() => Run(task, taskCancelTokenSource.Token));
                    }
                }
            }
        }

        /// <summary>
        /// Requests cancellation of the task with the provided TaskId, if it exists.
        /// Note: Canceling the task is not an immediate operation, and depends on when the Run function checks for canceled tokens.
        /// </summary>
        /// <param name="taskId">The id of the task to cancel.</param>
        /// <param name="type">The type of task to cancel.</param>
        public static void CancelTask(long taskId, TaskType type)
        {
            lock (Lock)
            {
                Tuple<long, TaskType> taskKey = new Tuple<long, TaskType>(taskId, type);
                if (CancellationTokens.ContainsKey(taskKey))
                {
                    // Only signals the token; the source stays registered until Run's cleanup
                    // removes it.
                    CancellationTokens[taskKey].Cancel();
                }
            }
        }

        public static bool ContainsTask(long taskId, TaskType type)
        {
            lock (Lock)
            {
                return CancellationTokens.ContainsKey(new Tuple<long, TaskType>(taskId, type));
            }
        }

        public static bool TryRunBlockingTask(ICancellableTask task)
        {
            // if the same task is already running, wait for it to finish instead of running it again
            if (ContainsTask(task.TaskId, task.Type))
            {
                // Polls once a second until the other run's cleanup removes the key, then returns
                // false because this call did not run the task.
                while (ContainsTask(task.TaskId, task.Type))
                {
                    Thread.Sleep(1000);
                }

                return false;
            }

            // Wait blocks the caller until the item ends and rethrows its failure wrapped in an
            // AggregateException.
            StartTask(task).Wait();
            return true;
        }

        private static void Run(ICancellableTask cancellableTask, CancellationToken cancellationToken)
        {
            // The item receives its token before its Run starts, so its code can check for
            // cancellation.
            cancellableTask.CancellationToken = cancellationToken;

            Task currentTask = null;
            try
            {
                // Because the token is passed to StartNew, a token already cancelled keeps the
                // delegate from starting, the task ends Canceled, and Wait throws.
                currentTask = Task.Factory.StartNew(cancellableTask.Run, cancellationToken);
                currentTask.Wait();
            }
            finally
            {
                // Cleanup is in finally, so the key is freed even when the item throws or is
                // cancelled.
                CleanupTaskInfo(cancellableTask);

                // When cancellation was requested but the item returned normally, its status is
                // RanToCompletion and a log entry is written; a Canceled status is not logged.
                if (cancellationToken.IsCancellationRequested && (currentTask?.Status != TaskStatus.Canceled))
                {
                    ServiceLogger.AddLogEntry(nameof(TaskManager), nameof(Run),
                        $"A task was canceled but ended with status '{currentTask?.Status}.'");
                }
            }
        }

        private static void CleanupTaskInfo(ICancellableTask task)
        {
            lock (Lock)
            {
                // The key is rebuilt from the item's current TaskId and Type, matching the key
                // used when it was registered.
                Tuple<long, TaskType> taskId = new Tuple<long, TaskType>(task.TaskId, task.Type);
                if (CancellationTokens.ContainsKey(taskId))
                {
                    CancellationTokens[taskId].Dispose();
                    CancellationTokens.Remove(taskId);
                }
            }
        }
        #endregion
    }
}
