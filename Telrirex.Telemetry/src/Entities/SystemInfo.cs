/*
 * Holds one system row for the context's SystemInformation set: OS, Jet and Excel version strings,
 * region, a byte Bitness and the machine id, tied to a user rather than a session.
 */
namespace Telrirex.Telemetry.Entities
{
    using System;
    
    public class SystemInfo
    {
        public System.Guid Id { get; set; }
        public string OSVersion { get; set; }
        public string JetVersion { get; set; }
        public string Region { get; set; }
        public byte Bitness { get; set; }
        public System.DateTime EventDate { get; set; }
        public System.Guid UserId { get; set; }
        public string MachineId { get; set; }
        public string EventVersion { get; set; }
        public string ExcelVersion { get; set; }
    }
}
