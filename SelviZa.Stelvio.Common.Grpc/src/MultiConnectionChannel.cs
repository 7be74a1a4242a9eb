using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;

namespace SelviZa.Stelvio.Common.Grpc {
    /// <summary>
    /// Channel that spreads calls over several connections to one target. A call goes to the least
    /// busy connection; when every connection carries the per-connection maximum and the pool has
    /// room, another connection is opened. Extra connections that stay unused for the idle timeout
    /// are closed; the first one is kept.
    /// </summary>
    public class MultiConnectionChannel : ChannelBase {
        private readonly List<PooledConnection> _connections = new List<PooledConnection>();
        private readonly Func<int, ChannelBase> _createChannel;
        private readonly PoolSettings _settings;
        private readonly Action<ChannelBase> _shutdownChannel;
        private readonly object _sync = new object();
        private readonly ITimer _timer;
        private bool _isShutdown;

        /// <param name="target">The target the connections go to.</param>
        /// <param name="createChannel">Opens the connection with the given index.</param>
        /// <param name="settings">Pool limits.</param>
        /// <param name="shutdownChannel">Closes a connection that the pool no longer needs.</param>
        public MultiConnectionChannel(string target, Func<int, ChannelBase> createChannel, PoolSettings settings, Action<ChannelBase> shutdownChannel)
            : base(target) {
            _createChannel = createChannel ?? throw new ArgumentNullException(nameof(createChannel));
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _shutdownChannel = shutdownChannel ?? throw new ArgumentNullException(nameof(shutdownChannel));
            // The idle check runs once per idle timeout, and at least once every millisecond. An
            // idle connection can therefore stay open for up to about twice the timeout.
            var interval = TimeSpan.FromMilliseconds(Math.Max(1, settings.IdleTimeoutMilliseconds));
            _timer = new ThreadingTimer(_ => CloseIdleConnections(), interval, interval);
        }

        /// <summary>
        /// Number of open connections.
        /// </summary>
        public int ConnectionCount {
            get {
                lock (_sync) {
                    return _connections.Count;
                }
            }
        }

        public override CallInvoker CreateCallInvoker() {
            return new PooledCallInvoker(this);
        }

        protected override Task ShutdownAsyncCore() {
            List<PooledConnection> connections;
            lock (_sync) {
                // Once this flag is set under the lock, Acquire throws. Connections are closed
                // outside the lock.
                _isShutdown = true;
                connections = _connections.ToList();
                _connections.Clear();
            }

            _timer.Dispose();
            foreach (var connection in connections) {
                _shutdownChannel(connection.Channel);
            }

            return Task.CompletedTask;
        }

        private PooledConnection Acquire() {
            lock (_sync) {
                if (_isShutdown) {
                    throw new ObjectDisposedException(nameof(MultiConnectionChannel));
                }

                // The least busy connection is chosen, and ties go to the earliest because OrderBy
                // is stable.
                var connection = _connections.OrderBy(c => c.ActiveCalls).FirstOrDefault();
                // Once the pool holds MaxConnections, calls are still admitted past
                // MaxCallsPerConnection. With 100 calls and 4 connections, the 401st call goes to
                // a connection already carrying 100.
                if (connection == null ||
                    (connection.ActiveCalls >= _settings.MaxCallsPerConnection && _connections.Count < _settings.MaxConnections)) {
                    // The index is the pool size before adding, so it can repeat after idle
                    // connections are removed. The channel is created while the lock is held.
                    var channel = _createChannel(_connections.Count);
                    connection = new PooledConnection(channel);
                    _connections.Add(connection);
                }

                connection.ActiveCalls++;
                connection.LastUsedUtc = DateTime.UtcNow;
                return connection;
            }
        }

        private void Release(PooledConnection connection) {
            lock (_sync) {
                // Release must be called exactly once per Acquire, or ActiveCalls drifts.
                connection.ActiveCalls--;
                connection.LastUsedUtc = DateTime.UtcNow;
            }
        }

        private void CloseIdleConnections() {
            List<PooledConnection> idle;
            lock (_sync) {
                var cutoff = DateTime.UtcNow.AddMilliseconds(-_settings.IdleTimeoutMilliseconds);
                // Skip(1) always keeps the first connection. Only connections with no calls and
                // unused since the cutoff are closed.
                idle = _connections.Skip(1).Where(c => c.ActiveCalls == 0 && c.LastUsedUtc <= cutoff).ToList();
                // Removal happens under the lock, while shutdown happens outside it so slow closes
                // don't block Acquire.
                _connections.RemoveAll(idle.Contains);
            }

            foreach (var connection in idle) {
                _shutdownChannel(connection.Channel);
            }
        }

        private sealed class PooledConnection {
            public PooledConnection(ChannelBase channel) {
                Channel = channel;
                Invoker = channel.CreateCallInvoker();
            }

            public int ActiveCalls { get; set; }
            public ChannelBase Channel { get; }
            public CallInvoker Invoker { get; }
            public DateTime LastUsedUtc { get; set; }
        }

        /// <summary>
        /// Each call holds its connection until it ends: a unary call until its response, a
        /// streaming call until its response stream ends or the call is disposed.
        /// </summary>
        private sealed class PooledCallInvoker : CallInvoker {
            private readonly MultiConnectionChannel _owner;

            public PooledCallInvoker(MultiConnectionChannel owner) {
                _owner = owner;
            }

            public override TResponse BlockingUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request) {
                var connection = _owner.Acquire();
                try {
                    return connection.Invoker.BlockingUnaryCall(method, host, options, request);
                } finally {
                    _owner.Release(connection);
                }
            }

            public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request) {
                var connection = _owner.Acquire();
                // The release action runs only once, whichever of completion, dispose or failure
                // reaches it first.
                var release = ReleaseOnce(connection);
                try {
                    var call = connection.Invoker.AsyncUnaryCall(method, host, options, request);
                    // The connection is released on any completion, including a fault or
                    // cancellation.
                    call.ResponseAsync.ContinueWith(_ => release(), TaskContinuationOptions.ExecuteSynchronously);
                    // Disposing a call that never completes still frees its connection.
                    return new AsyncUnaryCall<TResponse>(call.ResponseAsync, call.ResponseHeadersAsync, call.GetStatus, call.GetTrailers, () => { call.Dispose(); release(); });
                } catch {
                    // If starting the call throws, the slot taken by Acquire is given back.
                    release();
                    throw;
                }
            }

            public override AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request) {
                var connection = _owner.Acquire();
                var release = ReleaseOnce(connection);
                try {
                    var call = connection.Invoker.AsyncServerStreamingCall(method, host, options, request);
                    // The reader is given a LastUsedUtc refresh and the release action.
                    var reader = new CallbackAsyncStreamReader<TResponse>(call.ResponseStream, () => connection.LastUsedUtc = DateTime.UtcNow, release);
                    return new AsyncServerStreamingCall<TResponse>(reader, call.ResponseHeadersAsync, call.GetStatus, call.GetTrailers, () => { call.Dispose(); release(); });
                } catch {
                    release();
                    throw;
                }
            }

            public override AsyncClientStreamingCall<TRequest, TResponse> AsyncClientStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options) {
                var connection = _owner.Acquire();
                var release = ReleaseOnce(connection);
                try {
                    var call = connection.Invoker.AsyncClientStreamingCall(method, host, options);
                    // A client-streaming call holds its connection until its response completes.
                    call.ResponseAsync.ContinueWith(_ => release(), TaskContinuationOptions.ExecuteSynchronously);
                    return new AsyncClientStreamingCall<TRequest, TResponse>(call.RequestStream, call.ResponseAsync, call.ResponseHeadersAsync, call.GetStatus, call.GetTrailers, () => { call.Dispose(); release(); });
                } catch {
                    release();
                    throw;
                }
            }

            public override AsyncDuplexStreamingCall<TRequest, TResponse> AsyncDuplexStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options) {
                var connection = _owner.Acquire();
                var release = ReleaseOnce(connection);
                try {
                    var call = connection.Invoker.AsyncDuplexStreamingCall(method, host, options);
                    var reader = new CallbackAsyncStreamReader<TResponse>(call.ResponseStream, () => connection.LastUsedUtc = DateTime.UtcNow, release);
                    return new AsyncDuplexStreamingCall<TRequest, TResponse>(call.RequestStream, reader, call.ResponseHeadersAsync, call.GetStatus, call.GetTrailers, () => { call.Dispose(); release(); });
                } catch {
                    release();
                    throw;
                }
            }

            private Action ReleaseOnce(PooledConnection connection) {
                var released = 0;
                return () => {
                    // Interlocked.Exchange lets only the first caller through, even across
                    // threads.
                    if (Interlocked.Exchange(ref released, 1) == 0) {
                        _owner.Release(connection);
                    }
                };
            }
        }
    }
}
