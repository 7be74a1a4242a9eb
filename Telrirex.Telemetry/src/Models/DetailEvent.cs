using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Telemetry.Models
{
    /// <summary>
    /// Event used to record name and value pairs to be used as an extra detail event that happened together with a parent event.
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    public class DetailEvent : EventModelBase
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }

        /// <summary>
        /// Links the detail to the parent's Id so both can be joined.
        /// </summary>
        [DataMember]
        public Guid ParentEventId { get; set; }

        [DataMember]
        public EventType ParentEventType { get; set; }

        /// <summary>
        /// A null parent leaves ParentEventId empty and ParentEventType at its default.
        /// </summary>
        public DetailEvent(EventModelBase parentEvent, string name, string value)
            : base(EventType.Detail)
        {
            if (parentEvent != null)
            {
                ParentEventId = parentEvent.Id;
                ParentEventType = parentEvent.EventType;
            }
            Name = name;
            Value = value;
        }
    }
}
