/*
 * Holds one row for the context's UserStatus set, keyed by an int Id, recording a byte Status for
 * a UserId.
 */
namespace Telrirex.Telemetry.Entities
{
    using System;
    
    public class UserStatus
    {
        public int Id { get; set; }
        public System.Guid UserId { get; set; }
        public byte Status { get; set; }
        public System.DateTime EventDate { get; set; }
        public string EventVersion { get; set; }
    }
}
