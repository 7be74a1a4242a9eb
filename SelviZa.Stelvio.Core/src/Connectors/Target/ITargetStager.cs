/*
 * Declares a disposable stager that takes data per query and source table through StageAsync and
 * offers CommitAsync and AbortAsync. It carries a settable log and progress reporter, and raises
 * CallStarted and CallEnded events.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using SelviZa.Stelvio.Core.Replication;
using SelviZa.Stelvio.Logging.Abstractions;

namespace SelviZa.Stelvio.Core.Connectors.Target
{
    public interface ITargetStager : IDisposable
    {
        ILog _log { get; set; }

        IReportProgress ProgressReporter { get; set; }

        Task AbortAsync();

        Task CommitAsync();

        Task StageAsync(Query query, Table sourceTable, IData data, CancellationToken cancelToken);

        /// <summary>
        /// Raised after each IDataReader call
        /// </summary>
        event EventHandler<CallEventArgs> CallEnded;

        /// <summary>
        /// Raised before each IDataReader call
        /// </summary>
        event EventHandler<CallEventArgs> CallStarted;
    }
}
