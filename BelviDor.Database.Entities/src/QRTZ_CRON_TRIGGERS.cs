/*
 * Entity row holding a trigger's cron expression and time zone id, with navigation to the shared
 * QRTZ_TRIGGERS row.
 */
namespace BelviDor.Database.Entities
{
	using System;

	[Obsolete("This is a EF auto-generated for DB creation only, DO NOT USE")]
	public class QRTZ_CRON_TRIGGERS
	{
		public string SCHED_NAME { get; set; }
		public string TRIGGER_NAME { get; set; }
		public string TRIGGER_GROUP { get; set; }
		public string CRON_EXPRESSION { get; set; }
		public string TIME_ZONE_ID { get; set; }

		public virtual QRTZ_TRIGGERS QRTZ_TRIGGERS { get; set; }
	}
}
