/*
 * Holds one click row for the context's Clicks set, tied to a session by SessionId; MainRibbon is
 * stored as a byte.
 */
namespace Telrirex.Telemetry.Entities
{
    using System;
    
    public class Click
    {
        public System.Guid Id { get; set; }
        public string Button { get; set; }
        public byte MainRibbon { get; set; }
        public System.DateTime EventDate { get; set; }
        public System.Guid SessionId { get; set; }
        public string EventVersion { get; set; }
    }
}
