/*
 * Name/value row attached to another event by ParentEventId plus ParentEventType, and queried
 * through JetAnalyticsEntities.Details.
 */
using System;

namespace Telrirex.Analytics.Entities
{
	public partial class Details
	{
		public System.Guid Id { get; set; }
		public System.Guid ParentEventId { get; set; }
		public byte ParentEventType { get; set; }
		public string Name { get; set; }
		public string Value { get; set; }
		public System.DateTime EventDate { get; set; }
		public string EventVersion { get; set; }
	}
}
