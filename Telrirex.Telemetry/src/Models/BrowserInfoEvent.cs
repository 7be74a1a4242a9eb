using Telrirex.Services.Shared;
using System;
using System.Runtime.Serialization;

namespace Telrirex.Telemetry.Models
{
    /// <summary>
    /// To be raised when the browser-based Jet Component is being completly initialized and is ready to serve RSC requests
    /// </summary>
    [DataContract]
    [System.Reflection.Obfuscation(Exclude = true)]
    public class BrowserInfoEvent : EventModelBase, ISessionEvent
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Version { get; set; }
        [DataMember]
        public string Region { get; set; }
        /// <summary>
        /// Serialized as a bool here, while the BrowserInfo table stores it as a byte.
        /// </summary>
        [DataMember]
        public bool IsUserAdmin { get; set; }
        [DataMember]
        public Guid SessionId { get; set; }

        /// <summary>
        /// The session id is passed in here, unlike WindowEvent, whose SessionId must be set after
        /// construction.
        /// </summary>
        public BrowserInfoEvent(
                 string name, string version, string region,
                 bool isUserAdmin, Guid sessionId)
             : base(EventType.BrowserInfo)
        {
            Name = name;
            Version = version;
            Region = region;
            IsUserAdmin = isUserAdmin;
            SessionId = sessionId;
        }
    }
}
