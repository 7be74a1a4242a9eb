/*
 * Pairs a new-data-source connection type with a localized caption for display. The Caption getter
 * switches on the type the first time it is read and caches the result in myCaption. Several types
 * share one caption; for example, the dynamic and on-premises NAV SQL variants map to the same
 * text.
 */
using Telrirex.Data.Shared;
using GartaDex.Resources;

namespace PririNor.Web.Areas.DataSources.Models
{
    public class NewDataSourceConnectionTypeViewModel
    {
        /// <summary>
        /// Null means the caption has not been computed yet. A type the switch doesn't cover leaves
        /// it null, so Caption returns null and the switch runs again on every read.
        /// </summary>
        private string myCaption;

        /// <summary>
        /// Only the constructor sets this, so the cached caption cannot drift away from the type.
        /// </summary>
        public NewDataSourceConnectionType DataSourceConnectionType { get; private set; }

        public string Caption
        {
            get
            {
                if (myCaption == null)
                {
                    switch (DataSourceConnectionType)
                    {
                        case NewDataSourceConnectionType.Unknown:
                            myCaption = StringResources.NewDataSourceConnectionTypeSelectConnectionCaption;
                            break;
                        case NewDataSourceConnectionType.DynamicNavisionSql:
                        case NewDataSourceConnectionType.OnPremisesNavisionSql:
                            myCaption = StringResources.NewDataSourceConnectionTypeNavisionSqlCaption;
                            break;
                        // Both multitenant variants, dynamic and on-premises, show the multitenant
                        // caption.
                        case NewDataSourceConnectionType.DynamicNavisionSqlMulti:
                        case NewDataSourceConnectionType.OnPremisesNavisionSqlMulti:
                            myCaption = StringResources.NewDataSourceConnectionTypeNavisionSqlMultitenantCaption;
                            break;
                        case NewDataSourceConnectionType.DynamicNavisionWebService:
                            myCaption = StringResources.NewDataSourceConnectionTypeNavisionWebServiceCaption;
                            break;
                        case NewDataSourceConnectionType.DynamicNavisionWebServiceSaas:
                            myCaption = StringResources.NewDataSourceConnectionTypeBusinessCentralWebServicesCloudCaption;
                            break;
                        case NewDataSourceConnectionType.DynamicNavisionWebServiceCustomer:
                            myCaption = StringResources.NewDataSourceConnectionTypeBusinessCentralWebServicesOnPremCaption;
                            break;
                        // The local data service types for NAV and GP share one caption, and the
                        // three remote types below share another.
                        case NewDataSourceConnectionType.NavisionDataService:
                        case NewDataSourceConnectionType.GreatPlainsDataService:
                            myCaption = StringResources.NewDataSourceConnectionTypeOnPremisesDataServiceCaption;
                            break;
                        case NewDataSourceConnectionType.NavisionDataServiceRemote:
                        case NewDataSourceConnectionType.GreatPlainsDataServiceRemote:
                        case NewDataSourceConnectionType.CubeDataServiceRemote:
                            myCaption = StringResources.NewDataSourceConnectionTypeRemoteDataServiceCaption;
                            break;
                    }
                }
                return myCaption;
            }
        }

        public NewDataSourceConnectionTypeViewModel(NewDataSourceConnectionType dataSourceConnectionType)
        {
            DataSourceConnectionType = dataSourceConnectionType;
        }
    }
}
