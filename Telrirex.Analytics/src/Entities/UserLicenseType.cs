/*
 * Row pairing a UserId with a byte LicenseType, under its own integer key.
 */
using System;

namespace Telrirex.Analytics.Entities
{
	public partial class UserLicenseType
	{
		public int Id { get; set; }
		public System.Guid UserId { get; set; }
		public byte LicenseType { get; set; }
		public System.DateTime EventDate { get; set; }
		public string EventVersion { get; set; }
	}
}
