/*
 * Entity row naming a trigger by scheduler, trigger name and group, with an opaque byte blob for
 * its data.
 */
namespace BelviDor.Database.Entities
{
	using System;

	[Obsolete("This is a EF auto-generated for DB creation only, DO NOT USE")]
	public class QRTZ_BLOB_TRIGGERS
	{
		public string SCHED_NAME { get; set; }
		public string TRIGGER_NAME { get; set; }
		public string TRIGGER_GROUP { get; set; }
		public byte[] BLOB_DATA { get; set; }
	}
}
