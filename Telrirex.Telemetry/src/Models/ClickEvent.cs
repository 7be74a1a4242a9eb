using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Telemetry.Models
{
    /// <summary>
    /// Event used to record when a mouse has clicked a menu or ribbon item
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    public class ClickEvent : EventModelBase, ISessionEvent
    {
        [DataMember]
        public string Button { get; set; }

        /// <summary>
        /// Sent as 0 or 1.
        /// </summary>
        [DataMember]
        public bool MainRibbon { get; set; }

        [DataMember]
        public Guid SessionId { get; set; }

        /// <summary>
        /// SessionId is left empty here and set at logging time.
        /// </summary>
        public ClickEvent(string button, bool mainRibbon)
            : base(EventType.Click)
        {
            Button = button;
            MainRibbon = mainRibbon;
        }

        public ClickEvent(string button) : this(button, false) { }
    }
}
