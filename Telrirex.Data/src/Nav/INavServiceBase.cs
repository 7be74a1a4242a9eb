/*
 * Shared session-bound contract for reading metadata: tables, dimensions and global dimensions,
 * plus a table's fields, keys and details selected by table number. INavDataSourceService and
 * INavRemoteDataService both derive from it, so both expose these operations.
 */
using Telrirex.Data.Shared.Nav;
using Telrirex.Services.Shared;
using System.Collections.Generic;
using System.ServiceModel;

namespace Telrirex.Data.Nav
{
	[ServiceContract(Namespace = "http://www.reportvendor.example/jet.data.nav/navservicebase", SessionMode = SessionMode.Required)]
	internal interface INavServiceBase : INavDataSource, IJetDataSource, IRemoteLookupQuery
	{
		/// <summary>
		/// Every operation here declares JetUnexpectedFault, so server errors can reach clients as
		/// that typed fault.
		/// </summary>
		[FaultContract(typeof(JetUnexpectedFault))]
		[OperationContract]
		NavTableDictionary GetTables();
		[FaultContract(typeof(JetUnexpectedFault))]
		[OperationContract]
		IEnumerable<NavFieldInfo> GetDimensions();
		[FaultContract(typeof(JetUnexpectedFault))]
		[OperationContract]
		NavFieldDictionary GetFields(int table);
		[FaultContract(typeof(JetUnexpectedFault))]
		[OperationContract]
		NavKeyCollection GetKeys(int table);
		[FaultContract(typeof(JetUnexpectedFault))]
		[OperationContract]
		Dictionary<string, NavGlobalDimension> GetGlobalDimensions();
		[FaultContract(typeof(JetUnexpectedFault))]
		[OperationContract]
		NavTableDetails GetTableDetails(int table);
	}
}
