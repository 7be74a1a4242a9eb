using Telrirex.Data.CloudConnector;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;

namespace Telrirex.Drilldown.ViewModels
{
    /// <summary>
    /// Drilldown grid over a cloud connector source. The source answers the drilldown query
    /// string through its own ADO connection, so the ADO grid's fill serves it.
    /// </summary>
    internal class CloudConnectorDrilldownViewModel : AdoGridDrilldownViewModel
    {
        public CloudConnectorDrilldownViewModel(QueryInfo query, CloudConnectorDataSource dataSource, string companyName, AdoQueryStringInfo queryStringInfo, string title = null)
            : base(query, dataSource, companyName, queryStringInfo, title)
        {
        }
    }
}
