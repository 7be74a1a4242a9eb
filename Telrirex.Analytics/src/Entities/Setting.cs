/*
 * Row for one category/name/value setting tied to a UserId, queried through
 * JetAnalyticsEntities.Settings. SettingStaging has the same columns.
 */
using System;

namespace Telrirex.Analytics.Entities
{
    public partial class Setting
    {
        public System.Guid Id { get; set; }
        public string Category { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public System.DateTime EventDate { get; set; }
      public System.Guid UserId { get; set; }
	    public string EventVersion { get; set; }

	}
}
