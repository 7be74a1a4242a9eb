/*
 * Row recording the service version and client version seen together in one session, queried
 * through JetAnalyticsEntities.CompatibilityReports.
 */
using System;

namespace Telrirex.Analytics.Entities
{
	public partial class CompatibilityReport
	{
		public System.Guid Id { get; set; }
		public string ServiceVersion { get; set; }
		public string ClientVersion { get; set; }
		public byte ClientSKU { get; set; }
		public System.DateTime EventDate { get; set; }
		public System.Guid SessionId { get; set; }
		public string EventVersion { get; set; }
	}
}
