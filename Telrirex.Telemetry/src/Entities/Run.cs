/*
 * Holds one run row for the context's Runs set: a byte Type, an int RunDuration, and Cancelled and
 * Scheduled stored as bytes, tied to a session.
 */
namespace Telrirex.Telemetry.Entities
{
    using System;
    
    public class Run
    {
        public System.Guid Id { get; set; }
        public byte Type { get; set; }
        public int RunDuration { get; set; }
        public byte Cancelled { get; set; }
        public byte Scheduled { get; set; }
        public System.DateTime EventDate { get; set; }
        public System.Guid SessionId { get; set; }
        public string EventVersion { get; set; }
    }
}
