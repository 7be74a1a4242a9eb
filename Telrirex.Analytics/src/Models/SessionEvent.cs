using System;
using System.Reflection;
using System.Runtime.Serialization;
namespace Telrirex.Analytics.Models
{
    /// <summary>
    /// Analytics event model for events where user is logging into their Spreadsheet.
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    public class SessionEvent : EventModelBase, IUserEvent
    {
        /// <summary>
        /// Gets or sets the type of operation that wewre are in when session was instantiated.
        /// </summary>
        [DataMember]
        public string Engine { get; set; }

        /// <summary>
        /// Gets or sets the unique user hash.
        /// </summary>
        [DataMember]
        public Guid UserId { get; set; }

        /// <summary>
        /// Gets or sets the MachineId hash.
        /// </summary>
        [DataMember]
        public string MachineId { get; set; }

        /// <summary>
        /// The session's own Id becomes the SessionId stamped on later session events; MachineId is
        /// a SHA-256 hex string from the manager.
        /// </summary>
        public SessionEvent(string engine, Guid userId, string machineId) : base(EventType.Session)
        {
            Engine = engine;
            UserId = userId;
            MachineId = machineId;
        }
    }
}
