/*
 * Holds one report option lookup row for the context's ReportOptionLookups set: an int Duration
 * and an exception type name, tied to a session.
 */
namespace Telrirex.Telemetry.Entities
{
    using System;
    
    public class ReportOptionLookup
    {
        public System.Guid Id { get; set; }
        public int Duration { get; set; }
        public string ExceptionType { get; set; }
        public System.Guid SessionId { get; set; }
        public System.DateTime EventDate { get; set; }
        public string EventVersion { get; set; }
    }
}
