using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Telemetry.Models
{
    /// <summary>
    /// Event used to record when a data visual is refreshed. It reports the type of visual and the number of members returned.
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    public class DataVisualEvent : EventModelBase
    {

        [DataMember]
        public byte Type { get; set; }

        /// <summary>
        /// Groups visuals refreshed together under one refresh.
        /// </summary>
        [DataMember]
        public Guid RefreshId { get; set; }

        [DataMember]
        public int MemberCount { get; set; }

        /// <summary>
        /// Not an ISessionEvent, so Log never attaches a session id.
        /// </summary>
        public DataVisualEvent(Guid refreshId, byte visualType, int memberCount)
            : base(EventType.DataVisual)
        {
            RefreshId = refreshId;
            Type = visualType;
            MemberCount = memberCount;
        }
    }
}
