/*
 * Row for one conversion in a session, holding its Duration, a short ErrorCode and free-text
 * AdditionalContext, queried through JetAnalyticsEntities.Conversions.
 */
using System;

namespace Telrirex.Analytics.Entities
{
	public partial class Conversion
	{
		public System.Guid Id { get; set; }
		public int Duration { get; set; }
		public short ErrorCode { get; set; }
		public string AdditionalContext { get; set; }
		public System.Guid SessionId { get; set; }
		public System.DateTime EventDate { get; set; }
		public string EventVersion { get; set; }
	}
}
