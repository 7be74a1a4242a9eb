/*
 * Data contract carrying one setting, the report open type. The parameterless constructor leaves
 * it at the enum default, and the second constructor sets it.
 */
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models
{
	[Obfuscation(Exclude = true)]
	[DataContract(Namespace = Constants.TelrirexServiceSchemaNamespace, Name = "GeneralSettings")]
	public class GeneralSettings
	{
		[DataMember]
		public ReportOpenType ReportOpenType { get; set; }

		public ExtensionDataObject ExtensionData { get; set; }

		public GeneralSettings()
		{
		}

		public GeneralSettings(ReportOpenType type)
		{
			ReportOpenType = type;
		}
	}
}
