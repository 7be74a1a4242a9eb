/*
 * Entity row describing a job by scheduler, name and group, with its class name, boolean behavior
 * flags, serialized job data and the triggers that refer to it.
 */
namespace BelviDor.Database.Entities
{
	using System;
	using System.Collections.Generic;

	[Obsolete("This is a EF auto-generated for DB creation only, DO NOT USE")]
	public class QRTZ_JOB_DETAILS
	{
		public QRTZ_JOB_DETAILS()
		{
			// The set starts empty so navigation code can add triggers without a null check.
			this.QRTZ_TRIGGERS = new HashSet<QRTZ_TRIGGERS>();
		}

		public string SCHED_NAME { get; set; }
		public string JOB_NAME { get; set; }
		public string JOB_GROUP { get; set; }
		public string DESCRIPTION { get; set; }
		public string JOB_CLASS_NAME { get; set; }
		public bool IS_DURABLE { get; set; }
		public bool IS_NONCONCURRENT { get; set; }
		public bool IS_UPDATE_DATA { get; set; }
		public bool REQUESTS_RECOVERY { get; set; }
		public byte[] JOB_DATA { get; set; }

		public virtual ICollection<QRTZ_TRIGGERS> QRTZ_TRIGGERS { get; set; }
	}
}
