/*
 * Records one drag-and-drop action: the item moved, whether it succeeded, and the action and
 * result kinds as free text, plus a session id that the logger fills in before sending.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Telemetry.Models
{
    /// <summary>
    /// Event used to record every time a drag / drop operation is made on a ReportOption
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    public class DragDropEvent : EventModelBase, ISessionEvent
    {
        [DataMember]
        public string Item { get; set; }

        /// <summary>
        /// The constructor leaves this empty. TelemetryManagerBase.Log sets it when it is given a
        /// non-empty session id.
        /// </summary>
        [DataMember]
        public Guid SessionId { get; set; }

        [DataMember]
        public bool Success { get; set; }

        [DataMember]
        public string ActionType { get; set; }

        [DataMember]
        public string ResultType { get; set; }

        public DragDropEvent(string item, bool success, string actionType, string resultType)
            : base(EventType.DragDrop)
        {
            Item = item;
            Success = success;
            ActionType = actionType;
            ResultType = resultType;
        }
    }
}
