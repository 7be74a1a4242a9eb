/*
 * WCF callback contract through which INavDataSourceService calls back into its client: evaluating
 * calc fields, reporting progress and errors, pushing found records and reading centralized table
 * details. Every operation except SetError reports failure through an out ExceptionInfo.
 */
using Telrirex.Data.Shared;
using GartaDex;
using System.ServiceModel;
using System.Xml.Linq;

namespace Telrirex.Data.Nav
{
	/// <summary>
	/// Declared so that object results and object[] record rows can be serialized.
	/// </summary>
	[ServiceKnownType(typeof(object[]))]
	internal interface INavDataSourceCallback
	{
		[OperationContract]
		object EvaluateCalcField(string calcField, RecordKey record, out ExceptionInfo exception);
		[OperationContract]
		void SetError(ExceptionInfo exception);

		[OperationContract]
		void ReportProgress(QueryProgressReportedEventArgs e, out ExceptionInfo exception);
		[OperationContract]
		void NotifyRecordsFound(FieldCollection fields, object[][] records, out ExceptionInfo exception);
		[OperationContract]
		XElement GetCentralizedTableDetails(int tableId, out ExceptionInfo exception);
		[OperationContract]
		int? GetCentralizedDrilldownForm(int tableId, out ExceptionInfo exception);
	}
}
