/*
 * Serializable result of a report name check: a flag telling whether the name was unique, and a
 * replacement name beside it.
 */
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models
{
	[Obfuscation(Exclude = true)]
	[DataContract(Namespace = Constants.TelrirexServiceSchemaNamespace, Name = "ReportNameConflictResult")]
	internal class ReportNameConflictResult : IExtensibleDataObject
	{
		[DataMember] public bool IsUniqueReportName { get; set; }

		[DataMember] public string NewReportName { get; set; }

		/// <summary>
		/// newName defaults to an empty string, so a caller reporting a unique name can leave it
		/// out.
		/// </summary>
		public ReportNameConflictResult(bool isUniqueReportName, string newName = "")
		{
			IsUniqueReportName = isUniqueReportName;
			NewReportName = newName;
		}

		public ExtensionDataObject ExtensionData { get; set; }
	}
}
