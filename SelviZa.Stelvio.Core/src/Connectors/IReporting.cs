/*
 * Declares an async schema-collection lookup filtered by restriction values, and a try-pattern
 * call that hands back a DbConnection when one can be created.
 */
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;

namespace SelviZa.Stelvio.Core.Connectors
{
    public interface IReporting
    {
        Task<DataTable> GetSchemaAsync(string collectionName, string[] restrictions, CancellationToken cancellationToken);

        bool TryCreateConnection(out DbConnection dbConnection);
    }
}
