/*
 * Holds one data visual row for the context's DataVisuals set; it carries a RefreshId where most
 * rows carry a SessionId.
 */
namespace Telrirex.Telemetry.Entities
{
    using System;
    
    public class DataVisual
    {
        public System.Guid Id { get; set; }
        public byte Type { get; set; }
        public int MemberCount { get; set; }
        public System.DateTime EventDate { get; set; }
        public System.Guid RefreshId { get; set; }
        public string EventVersion { get; set; }
    }
}
