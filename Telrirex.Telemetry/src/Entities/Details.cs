/*
 * Holds one name/value row for the context's Details set, attached to another event row through
 * ParentEventId and a byte ParentEventType rather than to a session.
 */
namespace Telrirex.Telemetry.Entities
{
    using System;
    
    public class Details
    {
        public System.Guid Id { get; set; }
        public System.Guid ParentEventId { get; set; }
        public byte ParentEventType { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public System.DateTime EventDate { get; set; }
        public string EventVersion { get; set; }
    }
}
