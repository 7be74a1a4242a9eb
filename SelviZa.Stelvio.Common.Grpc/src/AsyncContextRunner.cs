using System;
using System.Threading.Tasks;
using Nito.AsyncEx;
using SelviZa.Stelvio.Core.Utils;

namespace SelviZa.Stelvio.Common.Grpc {
    /// <summary>
    /// Runs a task to completion on a private single-threaded context, so blocking on it cannot
    /// deadlock on the caller's synchronization context.
    /// </summary>
    public class AsyncContextRunner : IRunTasksSynchronously {
        public void Run(Func<Task> taskFunc) {
            AsyncContext.Run(taskFunc);
        }

        public T Run<T>(Func<Task<T>> taskFunc) {
            return AsyncContext.Run(taskFunc);
        }
    }
}
