/*
 * Row for one button-click event in a session, queried through JetAnalyticsEntities.Clicks.
 */
using System;

namespace Telrirex.Analytics.Entities
{
	public partial class Click
	{
		public System.Guid Id { get; set; }
		public string Button { get; set; }
		public byte MainRibbon { get; set; }
		public System.DateTime EventDate { get; set; }
		public System.Guid SessionId { get; set; }
		public string EventVersion { get; set; }
	}
}
