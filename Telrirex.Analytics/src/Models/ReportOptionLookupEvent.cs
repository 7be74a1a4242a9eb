using System;
using System.Reflection;
using System.Runtime.Serialization;
namespace Telrirex.Analytics.Models
{
    /// <summary>
    /// Analytics event model for the duration of report option lookup/resolution 
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    public class ReportOptionLookupEvent : EventModelBase, ISessionEvent
    {

        /// <summary>
        /// Gets or sets the duration of report option result resolution/lookup
        /// </summary>
        [DataMember]
        public int Duration { get; set; }

        /// <summary>
        /// Gets or sets the exception type if the lookup failed
        /// </summary>
        [DataMember]
        public string ExceptionType { get; set; }

        /// <summary>
        /// Gets or sets the Guid for the user session
        /// </summary>
        [DataMember]
        public Guid SessionId { get; set; }

        /// <summary>
        /// A Analytics event (<see cref="EventModelBase"/>) that indicates use of the report option look up/resolution System yield by Jet BCL
        /// </summary>
        /// <param name="duration">Whole milliseconds that report option lookup took</param>
        public ReportOptionLookupEvent(int duration, string exceptionType = "") : base(EventType.ReportOptionLookup)
        {
            // Duration is in whole milliseconds.
            Duration = duration;
            // An empty ExceptionType means the lookup succeeded; it is serialized as an empty
            // string, not null.
            ExceptionType = exceptionType;
        }
    }
}
