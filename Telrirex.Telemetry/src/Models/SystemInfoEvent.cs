/*
 * Describes the client machine as a serializable event tagged EventType.SystemInfo. Its
 * constructor takes no arguments, so callers must set every property afterwards, and unset strings
 * stay null. Only the members marked DataMember are serialized, and all of them are.
 */
using Telrirex.Services.Shared;
using System.Runtime.Serialization;

namespace Telrirex.Telemetry.Models
{
    /// <summary>
    /// designated for Kusto ingestion
    /// </summary>
    [DataContract]
    [System.Reflection.Obfuscation(Exclude = true)]
    public class SystemInfoEvent : EventModelBase
    {
        [DataMember]
        public string OSVersion { get; set; }

        [DataMember]
        public string JetVersion { get; set; }

        /// <summary>
        /// Engine has no matching column on the SystemInfo entity; the entities store an engine
        /// only on Session.
        /// </summary>
        [DataMember]
        public string Engine { get; set; }

        [DataMember]
        public string Region { get; set; }

        /// <summary>
        /// Bitness is a byte here, the same as on SystemInfo and SystemInfoStaging.
        /// </summary>
        [DataMember]
        public byte Bitness { get; set; }

        [DataMember]
        public string MachineId { get; set; }

        [DataMember]
        public string ExcelVersion { get; set; }

        public SystemInfoEvent()
            : base(EventType.SystemInfo)
        { }

    }
}
