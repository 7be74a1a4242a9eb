using System;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using Grpc.Core.Interceptors;
using SelviZa.Stelvio.Logging.Abstractions;

namespace SelviZa.Stelvio.Common.Grpc.Interceptors.Exceptions {
    /// <summary>
    /// Turns the RpcException of a failed call into the error the server reported: cancellation
    /// becomes OperationCanceledException, anything else an exception with the server's message.
    /// </summary>
    public class RpcExceptionWrapper {
        private readonly Func<bool> _isDevMode;
        private readonly ILog _log;

        /// <param name="isDevMode">In development mode the RpcException is passed on as it is, with all its debug detail.</param>
        /// <param name="log">Where failed calls are logged; may be null.</param>
        public RpcExceptionWrapper(Func<bool> isDevMode, ILog log) {
            _isDevMode = isDevMode ?? throw new ArgumentNullException(nameof(isDevMode));
            _log = log;
        }

        public Exception Wrap(RpcException exception) {
            // Every failure is logged, including cancellations, before it is translated.
            _log?.Exception(exception, "gRPC call failed with status {StatusCode}", exception.StatusCode);
            // Cancellation is checked before dev mode, so callers always get
            // OperationCanceledException for it.
            if (exception.StatusCode == StatusCode.Cancelled) {
                return new OperationCanceledException(exception.Status.Detail, exception);
            }

            if (_isDevMode()) {
                return exception;
            }

            // An empty detail falls back to the status code name, for example "Unavailable".
            var message = string.IsNullOrEmpty(exception.Status.Detail) ? exception.StatusCode.ToString() : exception.Status.Detail;
            return new InvalidOperationException(message, exception);
        }
    }

    /// <summary>
    /// Client interceptor that passes call failures through <see cref="RpcExceptionWrapper"/>.
    /// </summary>
    public class RpcExceptionInterceptor : Interceptor {
        private readonly RpcExceptionWrapper _wrapper;

        public RpcExceptionInterceptor(RpcExceptionWrapper wrapper) {
            _wrapper = wrapper ?? throw new ArgumentNullException(nameof(wrapper));
        }

        public override TResponse BlockingUnaryCall<TRequest, TResponse>(TRequest request, ClientInterceptorContext<TRequest, TResponse> context, BlockingUnaryCallContinuation<TRequest, TResponse> continuation) {
            try {
                return continuation(request, context);
            } catch (RpcException ex) {
                throw _wrapper.Wrap(ex);
            }
        }

        public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(TRequest request, ClientInterceptorContext<TRequest, TResponse> context, AsyncUnaryCallContinuation<TRequest, TResponse> continuation) {
            var call = continuation(request, context);
            // Only the response task is translated. Headers, status and trailers pass through
            // unchanged.
            return new AsyncUnaryCall<TResponse>(Translate(call.ResponseAsync), call.ResponseHeadersAsync, call.GetStatus, call.GetTrailers, call.Dispose);
        }

        public override AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(TRequest request, ClientInterceptorContext<TRequest, TResponse> context, AsyncServerStreamingCallContinuation<TRequest, TResponse> continuation) {
            var call = continuation(request, context);
            // Only failures from reading the response stream are translated.
            return new AsyncServerStreamingCall<TResponse>(new TranslatingStreamReader<TResponse>(call.ResponseStream, _wrapper), call.ResponseHeadersAsync, call.GetStatus, call.GetTrailers, call.Dispose);
        }

        private async Task<TResponse> Translate<TResponse>(Task<TResponse> response) {
            try {
                return await response.ConfigureAwait(false);
            } catch (RpcException ex) {
                throw _wrapper.Wrap(ex);
            }
        }

        private sealed class TranslatingStreamReader<T> : IAsyncStreamReader<T> {
            private readonly IAsyncStreamReader<T> _target;
            private readonly RpcExceptionWrapper _wrapper;

            public TranslatingStreamReader(IAsyncStreamReader<T> target, RpcExceptionWrapper wrapper) {
                _target = target;
                _wrapper = wrapper;
            }

            public T Current => _target.Current;

            public async Task<bool> MoveNext(CancellationToken cancellationToken) {
                try {
                    return await _target.MoveNext(cancellationToken).ConfigureAwait(false);
                } catch (RpcException ex) {
                    throw _wrapper.Wrap(ex);
                }
            }
        }
    }
}
