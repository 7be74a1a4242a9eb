using System;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;

namespace SelviZa.Stelvio.Common.Grpc {
    /// <summary>
    /// <see cref="IAsyncStreamReader<TResponse>"/> implementation that wraps another instance. Calls specified callback
    /// for every READ.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1063:ImplementIDisposableCorrectly", Justification = "Disposal is done following the 'encapsulation' pattern.")]
    public class CallbackAsyncStreamReader<TResponse> : IAsyncStreamReader<TResponse>, IDisposable, IAsyncDisposable {
        // Callback for every READ.
        private readonly Action _callback;
        // Callback for READ that indicates the end of stream.
        private readonly Action _completedAction;
        // Target instance.
        private readonly IAsyncStreamReader<TResponse> _target;
        // Indicates end of stream.
        private bool _endOfStream;
        private bool _isDisposed;

        /// <summary>
        /// CTOR
        /// </summary>
        public CallbackAsyncStreamReader(IAsyncStreamReader<TResponse> target, Action callback, Action completedAction) {
            _target = target ?? throw new ArgumentNullException("target");
            _callback = callback ?? throw new ArgumentNullException("callback");
            _completedAction = completedAction ?? throw new ArgumentNullException("completedAction");
            _endOfStream = false;
        }

        /// <summary>
        /// Fires when disposing.
        /// </summary>
        public ValueTask DisposeAsync() {
            // Only a target that supports async disposal is released here. This path leaves
            // _isDisposed unset.
            if (_target is IAsyncDisposable target) {
                return target.DisposeAsync();
            }

            return new ValueTask(Task.CompletedTask);
        }

        /// <summary>
        /// Fires for every READ and calls the callback.
        /// </summary>
        public Task<bool> MoveNext(CancellationToken cancellationToken) {
            // After the end of stream, no callback runs and the target is not read again.
            if (_endOfStream) {
                return Task.FromResult(false);
            } else {
                // The continuation also runs when the target read faults, so the callback fires
                // before t.Result rethrows. If the token is cancelled before it starts, neither
                // callback runs.
                return _target.MoveNext(cancellationToken).ContinueWith(t => {
                    _callback();
                    if (!t.Result) {
                        // Set before the completion action so that later calls return false
                        // without touching the target. On the success path this means the
                        // completion action runs once.
                        _endOfStream = true;
                        _completedAction();
                    }
                    return t.Result;
                }, cancellationToken);
            }
        }

        /// <summary>
        /// Delegate to the target.
        /// </summary>
        public TResponse Current => _target.Current;

        /// <summary>
        /// Dispose the instance.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the instance.
        /// </summary>
        /// <param name="disposing">Flag to indicate explicit or implicit dispose.</param>
        protected virtual void Dispose(bool disposing) {
            if (!_isDisposed) {
                // The flag makes repeated calls no-ops, so the target is disposed at most once.
                if (_target is IDisposable target) {
                    target.Dispose();
                }
                _isDisposed = true;
            }
        }
    }
}
