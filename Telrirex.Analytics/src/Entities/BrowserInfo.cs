/*
 * Row for one browser-information event, tied to a session by SessionId and queried through
 * JetAnalyticsEntities.BrowserInformation.
 */
using System;

namespace Telrirex.Analytics.Entities
{
	public partial class BrowserInfo
	{
		public System.Guid Id { get; set; }
		public string Name { get; set; }
		public string Version { get; set; }
		public string Region { get; set; }
		/// <summary>
		/// Byte here, whereas BrowserInfoEvent uses a bool.
		/// </summary>
		public byte IsUserAdmin { get; set; }
		public System.DateTime EventDate { get; set; }
		public System.Guid SessionId { get; set; }
		public string EventVersion { get; set; }
	}
}
