/*
 * Same columns as Setting, including the Guid Id, kept in a separate set exposed as
 * JetAnalyticsEntities.SettingStagings.
 */
using System;

namespace Telrirex.Analytics.Entities
{
    public partial class SettingStaging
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
