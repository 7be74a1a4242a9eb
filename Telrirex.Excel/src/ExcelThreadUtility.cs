using System;
using System.Threading;

namespace Telrirex.Excel
{
    /// <summary>
    /// Excel's object model may only be used from Excel's main thread. Calls from other threads
    /// are passed to that thread, unless it is blocked in one of Excel's events, waiting for them.
    /// </summary>
    internal static class ExcelThreadUtility
    {
        private static Thread myMainThread;
        private static SynchronizationContext myMainContext;

        /// <summary>
        /// Set while Excel's main thread runs an event handler of the add-in.
        /// </summary>
        public static bool IsMainThreadBlocked { get; set; }

        /// <summary>
        /// True on Excel's main thread, and on every thread while none is known.
        /// </summary>
        public static bool IsMainThread => myMainThread == null || myMainThread == Thread.CurrentThread;

        /// <summary>
        /// Takes the calling thread as Excel's main thread.
        /// </summary>
        public static void SetMainThread()
        {
            myMainThread = Thread.CurrentThread;
            myMainContext = SynchronizationContext.Current;
        }

        public static void InvokeIfRequired(Action action, bool doEvents = false)
        {
            InvokeIfRequired<object>(() =>
            {
                action();
                return null;
            });

            if (doEvents && IsMainThread && myMainThread != null)
            {
                System.Windows.Forms.Application.DoEvents();
            }
        }

        public static T InvokeIfRequired<T>(Func<T> function)
        {
            if (IsMainThread || IsMainThreadBlocked || myMainContext == null)
            {
                return function();
            }

            T result = default(T);
            Exception error = null;
            myMainContext.Send(_ =>
            {
                try
                {
                    result = function();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            }, null);

            if (error != null)
            {
                throw error;
            }

            return result;
        }
    }
}
