using System;
using System.Reflection;
using System.Runtime.Serialization;
using GartaDex;

namespace Telrirex.Telemetry.Models
{
    /// <summary>
    /// Event used to record the time taken (in ms) to convert a ReportResult to a Pivot-compatible format
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    public class ConversionEvent : EventModelBase, ISessionEvent
    {
        /// <summary>
        /// Conversion time in milliseconds.
        /// </summary>
        [DataMember]
        public int Duration { get; set; }

        [DataMember]
        public byte ErrorCode { get; set; }

        [DataMember]
        public string AdditionalContext { get; set; }

        [DataMember]
        public Guid SessionId { get; set; }

        /// <summary>
        /// additionalContext is optional and may be null.
        /// </summary>
        public ConversionEvent(int duration, byte errorCode, string additionalContext = null)
            : base(EventType.Conversion)
        {
            Duration = duration;
            ErrorCode = errorCode;
            AdditionalContext = additionalContext;
        }
    }
}
