/*
 * Row for a report-option lookup in a session, with its Duration and an ExceptionType string,
 * queried through JetAnalyticsEntities.ReportOptionLookups.
 */
using System;

namespace Telrirex.Analytics.Entities
{
	public partial class ReportOptionLookup
	{
		public System.Guid Id { get; set; }
		public int Duration { get; set; }
		public string ExceptionType { get; set; }
		public System.Guid SessionId { get; set; }
		public System.DateTime EventDate { get; set; }
		public string EventVersion { get; set; }
	}
}
