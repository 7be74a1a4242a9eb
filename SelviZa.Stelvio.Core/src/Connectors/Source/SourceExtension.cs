/*
 * Lets any source receive the commit notification: a source that implements
 * ISourceStagerEventHandler has OnCommitAsync forwarded, and any other completes at once with
 * nothing done.
 */
using SelviZa.Stelvio.Core.Replication;
using System.Threading;
using System.Threading.Tasks;

namespace SelviZa.Stelvio.Core.Connectors.Source
{
    public static class SourceExtension
    {
        public static async Task OnCommitAsync(this ISource source, QueryRunRequest request, CancellationToken cancellationToken = default)
        {
            if (source is ISourceStagerEventHandler eventHandler)
            {
                await eventHandler.OnCommitAsync(request, cancellationToken);
            }
        }
    }
}
