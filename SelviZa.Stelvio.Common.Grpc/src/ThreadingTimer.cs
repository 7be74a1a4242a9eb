using System;
using System.Threading;

namespace SelviZa.Stelvio.Common.Grpc {
    /// <summary>
    /// Timer interface implementation using System.Threading.Timer.
    /// </summary>
    public class ThreadingTimer : ITimer, IDisposable {
        private readonly Timer _timer;
        private bool _isDisposed;

        /// <summary>
        /// CTOR
        /// </summary>
        public ThreadingTimer(TimerCallback callback, TimeSpan dueTime, TimeSpan period) {
            // The timer starts at construction and fires first after dueTime, then every period.
            // For example, zero and 5s ticks immediately, then every five seconds.
            _timer = new Timer(callback, null, dueTime, period);
        }

        /// <summary>
        /// Dispose the timer.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the timer.
        /// </summary>
        /// <param name="disposing">Flag to indicate explicit or implicit dispose.</param>
        protected virtual void Dispose(bool disposing) {
            if (!_isDisposed) {
                // A callback already running can still finish after this.
                _isDisposed = true;
                _timer.Dispose();
            }
        }
    }
}
