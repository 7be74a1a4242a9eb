using System;
using System.Globalization;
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
        /// The culture of the given name (the UI culture chosen in the settings); the default UI
        /// culture when the name is empty or not a culture.
        /// </summary>
        public static CultureInfo GetThreadUICulture(string cultureName)
        {
            if (!string.IsNullOrEmpty(cultureName))
            {
                try
                {
                    return CultureInfo.GetCultureInfo(cultureName);
                }
                catch (CultureNotFoundException ex)
                {
                    GartaDex.JetLogger.Instance.Log(ex);
                }
            }
            return GartaDex.Resources.ResourceUtility.GetDefaultUICulture();
        }

        /// <summary>
        /// Sets the calling thread's UI culture to the culture of the given name, so text on this
        /// thread is read in the language chosen in the settings.
        /// </summary>
        public static void SetThreadUICulture(string cultureName)
        {
            Thread.CurrentThread.CurrentUICulture = GetThreadUICulture(cultureName);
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

        /// <summary>
        /// As <see cref="StartUIThread(Func{bool})"/>; afterwards, when the dispatcher loop has
        /// been shut down (or no window opened), the thread runs <paramref name="ended"/>.
        /// </summary>
        public static Thread StartUIThread(Func<bool> openWindow, Action ended)
        {
            return StartUIThread(() =>
            {
                try
                {
                    if (openWindow())
                    {
                        Dispatcher.Run();
                    }
                }
                finally
                {
                    ended?.Invoke();
                }

                return false;
            });
        }
    }
}
