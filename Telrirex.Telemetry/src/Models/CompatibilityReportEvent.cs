/*
 * Records one use of the compatibility report: the service and client versions and the client SKU,
 * sent with the session id that the logger assigns.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Telemetry.Models
{
    /// <summary>
    /// Event used to record compatibility report usage
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    public class CompatibilityReportEvent : EventModelBase, ISessionEvent
    {
        [DataMember]
        public string ServiceVersion { get; set; }

        [DataMember]
        public string ClientVersion { get; set; }

        [DataMember]
        public byte ClientSku { get; set; }

        [DataMember]
        public Guid SessionId { get; set; }

        public CompatibilityReportEvent(string serviceVersion, string clientVersion, string clientSku)
            : base(EventType.CompatibilityReport)
        {
            ServiceVersion = serviceVersion;
            ClientVersion = clientVersion;
            // The base class reduces the SKU name to a byte. Any name it does not list, including
            // null, becomes the Unknown code.
            ClientSku = EncodeClientSku(clientSku);
        }
    }
}
