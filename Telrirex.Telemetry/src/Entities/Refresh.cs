/*
 * Holds one refresh row for the context's Refreshes set; RefreshDuration is a string, unlike the
 * int durations on Run and Window.
 */
namespace Telrirex.Telemetry.Entities
{
    using System;
    
    public class Refresh
    {
        public System.Guid Id { get; set; }
        public byte Type { get; set; }
        public string RefreshDuration { get; set; }
        public byte ClientSKU { get; set; }
        public System.DateTime EventDate { get; set; }
        public System.Guid SessionId { get; set; }
        public string EventVersion { get; set; }
    }
}
