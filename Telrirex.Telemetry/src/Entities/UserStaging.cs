/*
 * Holds one row for the context's UserStagings set, keyed by an int Id, carrying both the byte
 * Status and the byte LicenseType for a UserId.
 */
namespace Telrirex.Telemetry.Entities
{
    using System;
    
    public class UserStaging
    {
        public int Id { get; set; }
        public System.Guid UserId { get; set; }
        public System.DateTime EventDate { get; set; }
        public byte Status { get; set; }
        public byte LicenseType { get; set; }
        public string EventVersion { get; set; }
    }
}
