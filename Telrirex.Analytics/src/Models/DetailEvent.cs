using System;
using System.Reflection;
using System.Runtime.Serialization;
namespace Telrirex.Analytics.Models
{
    /// <summary>
    /// Analytics event model for events with additional details
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    public class DetailEvent : EventModelBase
    {
        /// <summary>
        /// Gets or sets the name of the detail
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value of the detail
        /// </summary>
        [DataMember]
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the Guid of the parent event this detail is based on
        /// </summary>
        [DataMember]
        public Guid ParentEventId { get; set; }

        /// <summary>
        /// Gets or sets the type of the parent event
        /// </summary>
        [DataMember]
        public EventType ParentEventType { get; set; }

        /// <summary>
        /// A Analytics event (<see cref="EventModelBase"/>) that indicates a desired additional detail of an previously logged event
        /// </summary>
        /// <param name="parentEvent">Parent event to set detail for</param>
        /// <param name="name">Name of the detail</param>
        /// <param name="value">Value of the detail</param>
        public DetailEvent(EventModelBase parentEvent, string name, string value) : base(EventType.Detail)
        {
            // A null parent is allowed; the detail then carries an empty Guid and the enum's
            // default type.
            if (parentEvent != null)
            {
                ParentEventId = parentEvent.Id;
                ParentEventType = parentEvent.EventType;
            }
            // Name and value are always stored as given, even without a parent.
            Name = name;
            Value = value;
        }
    }
}
