/*
 * Row for one refresh in a session, carrying a Type code, a ClientSKU byte and a RefreshDuration
 * stored as a string.
 */
using System;

namespace Telrirex.Analytics.Entities
{
	public partial class Refresh
	{
		public System.Guid Id { get; set; }
		public byte Type { get; set; }
		public string RefreshDuration { get; set; }
		public byte ClientSKU { get; set; }
		public System.DateTime EventDate { get; set; }
		public System.Guid SessionId { get; set; }
		public string EventVersion { get; set; }
	}
}
