/*
 * Minimal user row: a Guid Id with its EventDate and EventVersion.
 */
using System;

namespace Telrirex.Analytics.Entities
{
	public partial class User
	{
		public System.Guid Id { get; set; }
		public System.DateTime EventDate { get; set; }
		public string EventVersion { get; set; }
	}
}
