/*
 * Declares running command script text either without results or through a DbDataReader, both
 * cancellable; implementations are disposable.
 */
using System;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;

namespace SelviZa.Stelvio.Core.Connectors.Target
{
    public interface ITargetCommandScript : IDisposable
    {
        Task RunCommandScriptAsync(string commandScript, CancellationToken cancelToken);

        Task<DbDataReader> RunReaderCommandScriptAsync(string commandScript, CancellationToken cancellationToken);
    }
}
