/*
 * Session-based WCF contract with exactly the table, field, key, value-caption, friendly-name and
 * drilldown operations of IGpRemoteDataService, and none of its account, budget or year
 * operations.
 */
using System.Data;
using Telrirex.Data.Shared.Ado;
using Telrirex.Services.Shared.Attributes;
using Telrirex.Services.Shared.MessageInspectors;
using System.ServiceModel;
using Telrirex.Data.Shared;
using Telrirex.Services.Shared;
using GartaDex;

namespace Telrirex.Data.Ado
{
    /// <summary>
    /// object[] and object[][] are known types so results typed as object, from ExecuteQuery or
    /// inside the array from ExecuteQueries, can carry object arrays or jagged arrays.
    /// </summary>
    [ServiceKnownType(typeof(object[]))]
    [ServiceKnownType(typeof(object[][]))]
    [ServiceContract(Namespace = "https://www.belrotia.com/jet.data.nav/navremotedataservice", SessionMode = SessionMode.Required)]
    [DataServiceContractBehavior(typeof(IWarehouseRemoteDataService), typeof(WarehouseDataServiceClientMessageInspector), typeof(AdoDataServiceDispatchMessageInspector))]
    internal interface IWarehouseRemoteDataService : IRemoteDataService, IRemoteLookupQuery
    {
        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
        TableDictionary GetTables();

        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
        FieldDictionary GetFields(string table);

        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
        TableLinkCollection GetForeignKeys(string table);

        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
        FieldCollection GetPrimaryKey(string table);
        
        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
        DataTable GetValueCaptionTable(string table, string field);

        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
        string[] GetFriendlyNameGroups();

        /// <summary>
        /// Matches IGpRemoteDataService.ExecuteDrilldownQuery exactly.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
        DataTable ExecuteDrilldownQuery(QueryInfo query, AdoQueryStringInfo queryStringInfo);
    }
}
