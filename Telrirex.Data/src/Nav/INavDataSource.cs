using Telrirex.Data.Shared.Nav;
using Telrirex.Data.Shared;
using System.ServiceModel;
using System;
using Telrirex.Services.Shared;

namespace Telrirex.Data.Nav
{
    /// <summary>
    /// Defines the basic members of all Data Sources for navision
    /// </summary>
    [ServiceKnownType(typeof(QueryInfo))]
    [ServiceKnownType(typeof(SpecialFieldInfo))]
    [ServiceContract]
    internal interface INavDataSource : IJetDataSource
    {
        /// <summary>
        /// Gets or Sets Nav-Specific Data Source Information
        /// </summary>
        NavDataSourceInfoBase Info { [OperationContract(Name = "NavInfoGet")][FaultContract(typeof(JetUnexpectedFault))]get; [OperationContract(Name = "NavInfoSet")][FaultContract(typeof(JetUnexpectedFault))]set;}

        /// <summary>
        /// Gets information about the tables, fields, and other things related to Navision
        /// we have loaded from the database
        /// </summary>
        NavDataSourceSchema NavSchema
        {
            // The schema is fetched as a service call when the data source is remote.
            [OperationContract]
            [FaultContract(typeof(JetUnexpectedFault))]
            get;
        }
        
        /// <summary>
        /// Raised when Centralized Table Details needs to be loaded by the data source.
        /// </summary>
		event EventHandler<LoadCentralizedTableDetailsEventArgs> CentralizedTableDetailsRequested;

        /// <summary>
        /// Raised when the Centralized NavDrilldown form is requested.
        /// </summary>
        event EventHandler<DrilldownFormRequestedEventArgs> CentralizedDrilldownFormRequested;
    }
}
