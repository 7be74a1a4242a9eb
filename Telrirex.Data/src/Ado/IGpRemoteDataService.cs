/*
 * Session-based WCF service contract that adds table, field, key, account, budget and fiscal-year
 * lookups and a drilldown call on top of the base remote contract. Every operation declares
 * JetUnexpectedFault as its fault type.
 */
using System.Data;
using Telrirex.Data.Shared.Ado;
using Telrirex.Data.Ado;
using Telrirex.Services.Shared.Attributes;
using Telrirex.Services.Shared.MessageInspectors;
using System.ServiceModel;
using Telrirex.Data.Shared;
using Telrirex.Services.Shared;
using GartaDex;

namespace Telrirex.Data.Ado
{
    /// <summary>
    /// AdoQueryStringInfo[] is registered as a known type so WCF can serialize arrays of it where a
    /// declared type does not name it; namespace and session mode match IRemoteDataService.
    /// </summary>
    [ServiceKnownType(typeof(AdoQueryStringInfo[]))]
    [ServiceContract(Namespace = "https://www.belrotia.com/jet.data.nav/navremotedataservice", SessionMode = SessionMode.Required)]
    [DataServiceContractBehavior(typeof(IGpRemoteDataService), typeof(GpDataServiceClientMessageInspector), typeof(AdoDataServiceDispatchMessageInspector))]
    internal interface IGpRemoteDataService : IRemoteDataService, IRemoteLookupQuery
    {
        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
        string[] GetFriendlyNameGroups();

        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
        TableDictionary GetTables();

        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
        FieldDictionary GetFields(string table);

        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
        GpAccountDictionary GetAccounts();

        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
        GpBudgetCollection GetBudgets();

        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
        int GetCurrentYear();

        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
        GpYearDefinitionCollection GetFiscalYears();
        
        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
        StringCollection GetCurrentBudgetIds();

        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
        int GetFirstOpenYear();

        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
        TableLinkCollection GetForeignKeys(string table);

        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
        FieldCollection GetPrimaryKey(string table);

        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
        DataTable GetValueCaptionTable(string table, string field);
        
        /// <summary>
        /// Same signature as IWarehouseRemoteDataService.ExecuteDrilldownQuery, with the rows
        /// returned as a DataTable.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
        DataTable ExecuteDrilldownQuery(QueryInfo query, AdoQueryStringInfo queryStringInfo);
    }
}
