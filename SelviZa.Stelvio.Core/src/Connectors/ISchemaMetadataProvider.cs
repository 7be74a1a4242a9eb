/*
 * Declares a cancellable async lookup of a named schema collection, filtered by restriction values
 * and returned as a DataTable.
 */
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using SelviZa.Stelvio.Logging.Abstractions;

namespace SelviZa.Stelvio.Core.Connectors
{
    public interface ISchemaMetadataProvider
    {
        Task<DataTable> GetSchemaAsync(string collectionName, string[] restrictions, CancellationToken cancellationToken);
    }
}
