/*
 * Holds one error row for the context's Errors set; it has no session link, and Count is a long.
 */
namespace Telrirex.Telemetry.Entities
{
    using System;
    
    public class Error
    {
        public System.Guid Id { get; set; }
        public string ExceptionType { get; set; }
        public byte IsJetException { get; set; }
        public System.DateTime EventDate { get; set; }
        public long Count { get; set; }
        public string EventVersion { get; set; }
    }
}
