/*
 * Session-bound WCF contract for a data source service. It adds Initialize, primary-key lookup and
 * a notify-callback switch to the INavServiceBase operations, with INavDataSourceCallback as its
 * callback channel. The known types let schema and connection-info objects pass where a base type
 * is declared.
 */
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using GartaDex;
using System.ServiceModel;

namespace Telrirex.Data.Nav
{
	[ServiceKnownType(typeof(NavDataSourceSchema))]
	[ServiceKnownType(typeof(NavCFrontDataSourceInfo))]
	[ServiceKnownType(typeof(NavWebServiceDataSourceInfo))]
	[ServiceContract(Namespace = "http://www.reportvendor.example/jet.data.nav/navdatasourceservice", SessionMode = SessionMode.Required, CallbackContract = typeof(INavDataSourceCallback))]
	internal interface INavDataSourceService : INavServiceBase, INavDataSource, IJetDataSource, IRemoteLookupQuery
	{
		/// <summary>
		/// The getter and the setter are separate operations, so each read or write is its own
		/// call.
		/// </summary>
		bool UseNotifyCallback { [OperationContract] get; [OperationContract] set; }
		[OperationContract]
		void Initialize(NavCFrontDataSourceInfo info, EditionType editionType);
		[OperationContract]
		FieldCollection GetPrimaryKey(int table);
	}
}
