/*
 * Holds one window row for the context's Windows set: a string Type, an int OpenDuration and a
 * byte Cancelled, tied to a session.
 */
namespace Telrirex.Telemetry.Entities
{
    using System;
    
    public class Window
    {
        public System.Guid Id { get; set; }
        public string Type { get; set; }
        public int OpenDuration { get; set; }
        public byte Cancelled { get; set; }
        public System.DateTime EventDate { get; set; }
        public System.Guid SessionId { get; set; }
        public string EventVersion { get; set; }
    }
}
