/*
 * Holds one compatibility report row for the context's CompatibilityReports set, pairing a service
 * and client version string with a byte ClientSKU and a SessionId.
 */
namespace Telrirex.Telemetry.Entities
{
    using System;
    
    public class CompatibilityReport
    {
        public System.Guid Id { get; set; }
        public string ServiceVersion { get; set; }
        public string ClientVersion { get; set; }
        public byte ClientSKU { get; set; }
        public System.DateTime EventDate { get; set; }
        public System.Guid SessionId { get; set; }
        public string EventVersion { get; set; }
    }
}
