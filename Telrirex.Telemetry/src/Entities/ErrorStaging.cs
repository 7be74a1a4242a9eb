/*
 * Holds one row for the context's ErrorStagings set that carries the fields of Error and
 * ErrorSource together, keyed by an int Id, with ErrorId and SourceId holding their Guids.
 */
namespace Telrirex.Telemetry.Entities
{
    using System;
    
    public class ErrorStaging
    {
        public int Id { get; set; }
        public System.Guid ErrorId { get; set; }
        public string ExceptionType { get; set; }
        public byte IsJetException { get; set; }
        public System.DateTime EventDate { get; set; }
        public long Count { get; set; }
        public System.Guid SourceId { get; set; }
        public string Source { get; set; }
        public string EventVersion { get; set; }
    }
}
