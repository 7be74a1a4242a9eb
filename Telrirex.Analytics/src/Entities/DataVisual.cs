/*
 * Data-visual row linked to a refresh through RefreshId, not to a session, and queried through
 * JetAnalyticsEntities.DataVisuals.
 */
using System;

namespace Telrirex.Analytics.Entities
{
	public partial class DataVisual
	{
		public System.Guid Id { get; set; }
		public byte Type { get; set; }
		public int MemberCount { get; set; }
		public System.DateTime EventDate { get; set; }
		public System.Guid RefreshId { get; set; }
		public string EventVersion { get; set; }
	}
}
