/*
 * Holds one row for the context's UserLicenseTypes set, keyed by an int Id, recording a byte
 * LicenseType for a UserId.
 */
namespace Telrirex.Telemetry.Entities
{
    using System;
    
    public class UserLicenseType
    {
        public int Id { get; set; }
        public System.Guid UserId { get; set; }
        public byte LicenseType { get; set; }
        public System.DateTime EventDate { get; set; }
        public string EventVersion { get; set; }
    }
}
