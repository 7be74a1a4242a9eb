/*
 * Session-bound remote data service contract that adds totaling-account and closing-date filter
 * lookups to the base operations.
 */
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Attributes;
using Telrirex.Services.Shared.MessageInspectors;
using System.Collections;
using System.ServiceModel;

namespace Telrirex.Data.Nav
{
	[ServiceContract(Namespace = "https://www.reportvendor.example/jet.data.nav/navremotedataservice", SessionMode = SessionMode.Required)]
	[DataServiceContractBehavior(typeof(INavRemoteDataService), typeof(NavDataServiceClientMessageInspector), typeof(NavDataServiceDispatchMessageInspector))]
	internal interface INavRemoteDataService : INavServiceBase, INavDataSource, IJetDataSource, IRemoteLookupQuery, IRemoteDataService
	{
		/// <summary>
		/// The declared fault lets an unexpected server error reach the client as a typed
		/// JetUnexpectedFault.
		/// </summary>
		[FaultContract(typeof(JetUnexpectedFault))]
		[OperationContract]
		Hashtable GetTotalingAccounts();
		[FaultContract(typeof(JetUnexpectedFault))]
		[OperationContract]
		string GetExcludeClosingDatesFilter();
	}
}
