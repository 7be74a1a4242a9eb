/*
 * Entity row for a trigger: the job it runs, its state and type, and its start, end, next and
 * previous fire times as long integers. It also carries an optional calendar name, a misfire
 * setting, serialized data, and navigations to its job and per-kind detail rows.
 */
namespace BelviDor.Database.Entities
{
	using System;

	[Obsolete("This is a EF auto-generated for DB creation only, DO NOT USE")]
	public class QRTZ_TRIGGERS
	{
		public string SCHED_NAME { get; set; }
		public string TRIGGER_NAME { get; set; }
		public string TRIGGER_GROUP { get; set; }
		public string JOB_NAME { get; set; }
		public string JOB_GROUP { get; set; }
		public string DESCRIPTION { get; set; }
		public Nullable<long> NEXT_FIRE_TIME { get; set; }
		public Nullable<long> PREV_FIRE_TIME { get; set; }
		public Nullable<int> PRIORITY { get; set; }
		public string TRIGGER_STATE { get; set; }
		public string TRIGGER_TYPE { get; set; }
		public long START_TIME { get; set; }
		public Nullable<long> END_TIME { get; set; }
		public string CALENDAR_NAME { get; set; }
		public Nullable<int> MISFIRE_INSTR { get; set; }
		public byte[] JOB_DATA { get; set; }

		/// <summary>
		/// These are the inverse ends of the cron and simple rows' QRTZ_TRIGGERS properties and of
		/// the job-details row's trigger collection. Only one kind's detail row is expected per
		/// trigger, so the other kind navigations may be null.
		/// </summary>
		public virtual QRTZ_CRON_TRIGGERS QRTZ_CRON_TRIGGERS { get; set; }
		public virtual QRTZ_JOB_DETAILS QRTZ_JOB_DETAILS { get; set; }
		public virtual QRTZ_SIMPLE_TRIGGERS QRTZ_SIMPLE_TRIGGERS { get; set; }
		public virtual QRTZ_SIMPROP_TRIGGERS QRTZ_SIMPROP_TRIGGERS { get; set; }
	}
}
