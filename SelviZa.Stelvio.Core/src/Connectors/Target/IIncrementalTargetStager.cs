/*
 * Extends ITargetStager with two cancellable async delete operations, each taking a query, source
 * table and data; the stager is disposable.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using SelviZa.Stelvio.Core.Replication;

namespace SelviZa.Stelvio.Core.Connectors.Target
{
    public interface IIncrementalTargetStager : ITargetStager, IDisposable
    {
        Task DeleteRecordsInDataAsync(Query query, Table sourceTable, IData data, CancellationToken cancelToken);

        Task DeleteRecordsNotInDataAsync(Query query, Table sourceTable, IData data, CancellationToken cancelToken);
    }
}
