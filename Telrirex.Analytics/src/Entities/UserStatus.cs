/*
 * Row pairing a UserId with a byte Status, under its own integer key.
 */
using System;

namespace Telrirex.Analytics.Entities
{
	public partial class UserStatus
	{
		public int Id { get; set; }
		public System.Guid UserId { get; set; }
		public byte Status { get; set; }
		public System.DateTime EventDate { get; set; }
		public string EventVersion { get; set; }
	}
}
