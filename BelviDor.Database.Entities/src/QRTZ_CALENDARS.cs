/*
 * Entity row pairing a scheduler and a calendar name with the calendar stored as raw bytes.
 */
namespace BelviDor.Database.Entities
{
	using System;

	[Obsolete("This is a EF auto-generated for DB creation only, DO NOT USE")]
	public class QRTZ_CALENDARS
	{
		public string SCHED_NAME { get; set; }
		public string CALENDAR_NAME { get; set; }
		public byte[] CALENDAR { get; set; }
	}
}
