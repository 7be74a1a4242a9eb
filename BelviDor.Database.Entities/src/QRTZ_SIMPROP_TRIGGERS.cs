/*
 * Maps a row of generic trigger properties. For the trigger named by scheduler, trigger name and
 * group, it keeps three strings and two values each of int, long, decimal and bool, all nullable,
 * and links to its QRTZ_TRIGGERS row.
 */
namespace BelviDor.Database.Entities
{
	using System;

	[Obsolete("This is a EF auto-generated for DB creation only, DO NOT USE")]
	public class QRTZ_SIMPROP_TRIGGERS
	{
		public string SCHED_NAME { get; set; }
		public string TRIGGER_NAME { get; set; }
		public string TRIGGER_GROUP { get; set; }
		public string STR_PROP_1 { get; set; }
		public string STR_PROP_2 { get; set; }
		public string STR_PROP_3 { get; set; }
		public Nullable<int> INT_PROP_1 { get; set; }
		public Nullable<int> INT_PROP_2 { get; set; }
		public Nullable<long> LONG_PROP_1 { get; set; }
		public Nullable<long> LONG_PROP_2 { get; set; }
		public Nullable<decimal> DEC_PROP_1 { get; set; }
		public Nullable<decimal> DEC_PROP_2 { get; set; }
		public Nullable<bool> BOOL_PROP_1 { get; set; }
		public Nullable<bool> BOOL_PROP_2 { get; set; }
	
		/// <summary>
		/// Navigation to the trigger row that these properties belong to.
		/// </summary>
		public virtual QRTZ_TRIGGERS QRTZ_TRIGGERS { get; set; }
	}
}
