using System;
using System.Threading;
using System.Windows.Threading;

namespace TalbeTia.UI
{
    /// <summary>
    /// Starts the single-threaded apartment threads that windows and COM dialogs need, away from
    /// the host's main thread.
    /// </summary>
    internal static class ThreadUtility
    {
        /// <summary>
        /// Runs the action on a new STA thread; an exception it throws goes to the handler, or is
        /// logged when there is none. The caller may Join the returned thread.
        /// </summary>
        public static Thread StartSTAThread(Action action, Action<Exception> exceptionHandler = null)
        {
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    if (exceptionHandler == null)
                    {
                        GartaDex.JetLogger.Instance.Log(ex);
                    }
                    else
                    {
                        exceptionHandler(ex);
                    }
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        /// <summary>
        /// Starts a UI thread that runs the action and then the thread's dispatcher loop, which
        /// serves the windows the action showed until their dispatcher is shut down.
        /// </summary>
        public static Thread StartUIThread(Action action)
        {
            return StartUIThread(() =>
            {
                action();
                return true;
            });
        }

        /// <summary>
        /// As <see cref="StartUIThread(Action)"/>; the dispatcher loop runs only when the function
        /// returns true (a window was opened), otherwise the thread ends at once.
        /// </summary>
        public static Thread StartUIThread(Func<bool> openWindow)
        {
            var thread = new Thread(() =>
            {
                if (openWindow())
                {
                    Dispatcher.Run();
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }
    }
}
