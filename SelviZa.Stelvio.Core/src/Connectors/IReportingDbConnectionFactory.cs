/*
 * Declares a try-pattern factory that yields a DbConnection and reports success.
 */
using System.Data.Common;

namespace SelviZa.Stelvio.Core.Connectors
{
    public interface IReportingDbConnectionFactory
    {
        bool TryCreate(out DbConnection connection);
    }
}
