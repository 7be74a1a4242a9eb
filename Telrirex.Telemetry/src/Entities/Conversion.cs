/*
 * Holds one conversion row for the context's Conversions set: an int Duration, a short ErrorCode
 * and free text context, tied to a session.
 */
namespace Telrirex.Telemetry.Entities
{
    using System;
    
    public class Conversion
    {
        public System.Guid Id { get; set; }
        public int Duration { get; set; }
        public short ErrorCode { get; set; }
        public string AdditionalContext { get; set; }
        public System.Guid SessionId { get; set; }
        public System.DateTime EventDate { get; set; }
        public string EventVersion { get; set; }
    }
}
