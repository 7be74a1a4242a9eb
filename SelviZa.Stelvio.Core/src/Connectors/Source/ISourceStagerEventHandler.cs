/*
 * Declares a cancellable async callback run on commit for a given query run request.
 */
using System.Threading;
using System.Threading.Tasks;

using SelviZa.Stelvio.Core.Replication;

namespace SelviZa.Stelvio.Core.Connectors.Source
{
    public interface ISourceStagerEventHandler
    {
        Task OnCommitAsync(QueryRunRequest request, CancellationToken cancellationToken = default);
    }
}
