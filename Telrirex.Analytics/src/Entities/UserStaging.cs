/*
 * Flat row that holds both Status and LicenseType for one UserId. UserStatus and UserLicenseType
 * store these two fields separately.
 */
using System;

namespace Telrirex.Analytics.Entities
{
	public partial class UserStaging
	{
		public int Id { get; set; }
		public System.Guid UserId { get; set; }
		public System.DateTime EventDate { get; set; }
		public byte Status { get; set; }
		public byte LicenseType { get; set; }
		public string EventVersion { get; set; }
	}
}
