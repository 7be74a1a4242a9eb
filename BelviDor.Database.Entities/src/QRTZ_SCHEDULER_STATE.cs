/*
 * Entity row holding a scheduler instance's last check-in time and check-in interval, both stored
 * as long integers.
 */
namespace BelviDor.Database.Entities
{
	using System;

	[Obsolete("This is a EF auto-generated for DB creation only, DO NOT USE")]
	public class QRTZ_SCHEDULER_STATE
	{
		public string SCHED_NAME { get; set; }
		public string INSTANCE_NAME { get; set; }
		public long LAST_CHECKIN_TIME { get; set; }
		public long CHECKIN_INTERVAL { get; set; }
	}
}
