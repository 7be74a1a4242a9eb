using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Threading;
using GartaDex;

namespace TalbeTia.UI.ViewModels
{
    /// <summary>
    /// Runs one piece of work on a worker thread while the progress window shows. When the work
    /// ends the exception handler, if the work threw, and then CloseRequested run on the thread
    /// that called Start.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class MultiThreadedProgressWindowViewModel : ViewModelBase, IDisposable
    {
        private readonly Action myWork;
        private readonly Action<Exception> myExceptionHandler;

        public MultiThreadedProgressWindowViewModel(string title, Action work, Action<Exception> exceptionHandler)
        {
            Title = title;
            myWork = work;
            myExceptionHandler = exceptionHandler;
        }

        public event EventHandler CloseRequested;

        public string Title { get; }

        public void Start()
        {
            var dispatcher = Dispatcher.CurrentDispatcher;
            Task.Run(myWork).ContinueWith(task => dispatcher.BeginInvoke(new Action(() =>
            {
                if (task.Exception != null)
                {
                    myExceptionHandler?.Invoke(task.Exception.InnerExceptions.Count == 1 ? task.Exception.InnerException : task.Exception);
                }

                CloseRequested?.Invoke(this, EventArgs.Empty);
            })));
        }

        public void Dispose()
        {
            CloseRequested = null;
        }
    }
}
