/*
 * Holds one session row for the context's Sessions set, linking an engine name to a UserId and
 * MachineId.
 */
namespace Telrirex.Telemetry.Entities
{
    using System;
    
    public class Session
    {
        public System.Guid Id { get; set; }
        public System.DateTime EventDate { get; set; }
        public string Engine { get; set; }
        public System.Guid UserId { get; set; }
        public string MachineId { get; set; }
        public string EventVersion { get; set; }
    }
}
