/*
 * Entity row holding a trigger's repeat count, its long repeat interval and how often it has
 * fired, with navigation to the shared trigger row.
 */
namespace BelviDor.Database.Entities
{
	using System;

	[Obsolete("This is a EF auto-generated for DB creation only, DO NOT USE")]
	public class QRTZ_SIMPLE_TRIGGERS
	{
		public string SCHED_NAME { get; set; }
		public string TRIGGER_NAME { get; set; }
		public string TRIGGER_GROUP { get; set; }
		public int REPEAT_COUNT { get; set; }
		public long REPEAT_INTERVAL { get; set; }
		public int TIMES_TRIGGERED { get; set; }

		public virtual QRTZ_TRIGGERS QRTZ_TRIGGERS { get; set; }
	}
}
