using System;
using System.Reflection;
using System.Runtime.Serialization;
namespace Telrirex.Analytics.Models
{
    /// <summary>
    /// Internal Analytics event model for exceptions encountered across Jet components being thrown
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    internal class ErrorEvent : EventModelBase
    {
        /// <summary>
        /// Gets or sets the class name associated with the thrown exception
        /// </summary>
        [DataMember]
        public string ExceptionType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the error that was thrown was Jet branded or encoded.
        /// This particular detail is important to determine whether errors are expected, exist in .NET BCL, or if they are one of our own
        /// </summary>
        [DataMember]
        public bool IsJetException { get; set; }

        /// <summary>
        /// Gets or sets a Guid representation for the origin of the error: RunEvent, ...
        /// </summary>
        [DataMember]
        public Guid SourceId { get; set; }

        /// <summary>
        /// Gets or sets the count of times that this exception was thrown
        /// </summary>
        [DataMember]
        public long Count { get; set; }

        /// <summary>
        /// Gets or sets the origin of the error: Report Run, ...
        /// </summary>
        [DataMember]
        public string Source { get; set; }

        /// <summary>
        /// A Analytics event (<see cref="EventModelBase"/>) that indicates an error occured with a .NET subsystem
        /// </summary>
        /// <param name="exceptionType">String representation for the exception class</param>
        /// <param name="sourceId">Guid of the component that exception originated from</param>
        /// <param name="source">Name of the component that exception originated from</param>
        /// <param name="isJetException">Indicates if this exception was implicitly thrown by Jet in code</param>
        public ErrorEvent(string exceptionType, Guid sourceId, string source, bool isJetException) : base(EventType.Error)
        {
            // ExceptionType is the exception's type name as a string; the manager aggregates on
            // it, so identical names from one source merge into one event.
            ExceptionType = exceptionType;
            // IsJetException is sent as 0 or 1.
            IsJetException = isJetException;
            // SourceId is the run id when raised from a report run, so errors can be joined to
            // their RunEvent.
            SourceId = sourceId;
            // Count is left at zero here and set by the manager after aggregation.
            Source = source;
        }
    }
}
