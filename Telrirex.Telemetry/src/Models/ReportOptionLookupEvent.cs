using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Telemetry.Models
{
    /// <summary>
    /// Event to record the duration and exception type in milliseconds of each field search. 
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    public class ReportOptionLookupEvent : EventModelBase, ISessionEvent
    {
        /// <summary>
        /// Duration in milliseconds.
        /// </summary>
        [DataMember]
        public int Duration { get; set; }

        [DataMember]
        public string ExceptionType { get; set; }

        [DataMember]
        public Guid SessionId { get; set; }

        /// <summary>
        /// Empty ExceptionType means the search succeeded.
        /// </summary>
        public ReportOptionLookupEvent(int duration, string exceptionType = "")
            : base(EventType.ReportOptionLookup)
        {
            Duration = duration;
            ExceptionType = exceptionType;
        }
    }
}
