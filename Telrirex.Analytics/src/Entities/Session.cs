/*
 * Row for one session, recording its UserId, MachineId and an Engine string.
 */
using System;

namespace Telrirex.Analytics.Entities
{
	public partial class Session
	{
		public System.Guid Id { get; set; }
		public System.DateTime EventDate { get; set; }
		public string Engine { get; set; }
		public System.Guid UserId { get; set; }
		public string MachineId { get; set; }
		public string EventVersion { get; set; }
	}
}
