using System;
using System.Runtime.Serialization;
using Telrirex.Services.Shared;

namespace Telrirex.Telemetry.Models
{
    /// <summary>
    /// To be raised each time a modal window (Filter Window and Filter Domain Selector) is opened
    /// </summary>
    [DataContract]
    [System.Reflection.Obfuscation(Exclude = true)]
    public class WindowEvent : EventModelBase, ISessionEvent
    {
        [DataMember]
        public string Type { get; set; }
        [DataMember]
        public int OpenDuration { get; set; }
        [DataMember]
        public bool Cancelled { get; set; }
        [DataMember]
        public Guid SessionId { get; set; }

        /// <summary>
        /// Duration arrives as a double and is truncated toward zero, so 2.9 becomes 2. SessionId
        /// is not set here.
        /// </summary>
        public WindowEvent(string type, double duration, bool cancelled)
            : base(EventType.Window)
        {
            Type = type;
            // A cast outside the int range gives an unspecified value in an unchecked context, so
            // very large durations are not preserved.
            OpenDuration = (int)duration;
            Cancelled = cancelled;
        }

        public WindowEvent(string type) : this(type, 0, false) { }
    }
}
