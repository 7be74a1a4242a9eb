/*
 * Links a source string, keyed by SourceId, to an error row through ErrorId.
 */
namespace Telrirex.Telemetry.Entities
{
    using System;
    
    public class ErrorSource
    {
        public System.Guid SourceId { get; set; }
        public string Source { get; set; }
        public System.Guid ErrorId { get; set; }
        public System.DateTime EventDate { get; set; }
        public string EventVersion { get; set; }
    }
}
