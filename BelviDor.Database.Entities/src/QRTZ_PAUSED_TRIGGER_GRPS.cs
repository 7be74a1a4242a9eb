/*
 * Maps rows that name a paused trigger group under a scheduler name.
 */
namespace BelviDor.Database.Entities
{
	using System;

	[Obsolete("This is a EF auto-generated for DB creation only, DO NOT USE")]
	public class QRTZ_PAUSED_TRIGGER_GRPS
	{
		public string SCHED_NAME { get; set; }
		public string TRIGGER_GROUP { get; set; }
	}
}
