using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Telemetry.Models
{
    /// <summary>
    /// Event used to record when a new Telrirex session begins
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    public class SessionEvent : EventModelBase
    {
        /// <summary>
        /// Identifies the engine that started the session.
        /// </summary>
        [DataMember]
        public string Engine { get; set; }

        [DataMember]
        public string MachineId { get; set; }

        /// <summary>
        /// Its Id becomes the session id stamped on later events.
        /// </summary>
        public SessionEvent(string engine, string machineId)
            : base(EventType.Session)
        {
            Engine = engine;
            MachineId = machineId;
        }
    }
}
