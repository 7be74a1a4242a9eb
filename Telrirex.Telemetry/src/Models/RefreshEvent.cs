/*
 * Records a variable refresh: the refresh kind as a byte, its duration and the client SKU code,
 * with a session id that the logger fills in.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using Telrirex.Services.Shared;

namespace Telrirex.Telemetry.Models
{
    /// <summary>
    /// Event used to record when a Telrirex variable is refreshed
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    class RefreshEvent : EventModelBase, ISessionEvent
    {
        [DataMember]
        public byte Type { get; set; }

        [DataMember]
        public int RefreshDuration { get; set; }

        [DataMember]
        public byte ClientSku { get; set; }

        [DataMember]
        public Guid SessionId { get; set; }

        public RefreshEvent(RefreshType refreshType, int refreshDuration, string clientSku)
            : base(EventType.Refresh)
        {
            // Convert.ToByte on an enum uses its underlying numeric value and throws
            // OverflowException if that value exceeds 255.
            Type = Convert.ToByte(refreshType);
            RefreshDuration = refreshDuration;
            ClientSku = EncodeClientSku(clientSku);
        }
    }
}
