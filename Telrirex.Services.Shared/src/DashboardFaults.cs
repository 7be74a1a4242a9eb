/*
 * Three data-contract fault types, all deriving from TelrirexExpectedFaultBase, each carrying one
 * detail about a dashboard: its id, a corruption kind from a nested enum, or its name. DashboardId
 * and Corruption are marked DataMember, while DashboardName is not, so a data contract serializer
 * leaves the name out.
 */
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared
{
	[DataContract(Name = "DashboardNotFoundFault", Namespace = "http://BelroTia/PrinoRio/Schemas/2015/3")]
	internal class DashboardNotFoundFault : TelrirexExpectedFaultBase
	{
		[DataMember]
		public long DashboardId { get; private set; }

		public DashboardNotFoundFault(long dashboardId)
		{
			DashboardId = dashboardId;
		}
	}

	[DataContract(Name = "CorruptedDashboardFault", Namespace = "http://BelroTia/PrinoRio/Schemas/2015/3")]
	internal class CorruptedDashboardFault : TelrirexExpectedFaultBase
	{
		[DataMember]
		public DashboardCorruption Corruption { get; set; }

		public CorruptedDashboardFault(DashboardCorruption corruption)
		{
			Corruption = corruption;
		}

		/// <summary>
		/// The explicit values keep each member's number fixed if members are reordered or new ones
		/// are inserted.
		/// </summary>
		internal enum DashboardCorruption
		{
			NoPages = 0,
			VisualsNotOnPage = 1,
			// Names the service tier (Telrirex.Services) uses.
			TabNullOrEmpty = 2
		}
	}

	[DataContract(Name = "IncompatibleDashboardFault", Namespace = "http://BelroTia/PrinoRio/Schemas/2015/3")]
	internal class IncompatibleDashboardFault : TelrirexExpectedFaultBase
	{
		public string DashboardName { get; private set; }

		public IncompatibleDashboardFault(string name)
		{
			DashboardName = name;
		}
	}
}
