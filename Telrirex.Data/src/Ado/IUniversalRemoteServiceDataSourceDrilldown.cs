/*
 * Adds a drilldown call to IJetDataSource that returns its rows as a DataTable.
 */
using System.Data;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;

namespace Telrirex.Data.Ado
{
    internal interface IUniversalRemoteServiceDataSourceDrilldown : IJetDataSource
    {
        DataTable ExecuteRemoteDrilldownQuery(QueryInfo query, AdoQueryStringInfo queryStringInfo);
    }
}
