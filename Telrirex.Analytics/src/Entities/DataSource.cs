/*
 * Row giving a data-source Type code and DataSourceCount for a session, queried through
 * JetAnalyticsEntities.DataSources.
 */
using System;

namespace Telrirex.Analytics.Entities
{
	public partial class DataSource
	{
		public System.Guid Id { get; set; }
		public byte Type { get; set; }
		public int DataSourceCount { get; set; }
		public System.DateTime EventDate { get; set; }
		public System.Guid SessionId { get; set; }
		public string EventVersion { get; set; }
	}
}
