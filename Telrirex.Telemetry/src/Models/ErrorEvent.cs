/*
 * Reports one distinct exception text seen for a source, together with how often it occurred.
 * TelemetryManagerBase creates one of these per aggregated entry when it flushes a source's
 * exceptions.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using GartaDex;

namespace Telrirex.Telemetry.Models
{
    /// <summary>
    /// Event used to record application exceptions that can be traced to a ReportResult
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    class ErrorEvent : EventModelBase
    {
        [DataMember]
        public string ExceptionType { get; set; }

        [DataMember]
        public bool IsTelrirexException { get; set; }

        [DataMember]
        public Guid SourceId { get; set; }

        /// <summary>
        /// The constructor does not set this. The flush code fills it from the aggregated count
        /// through an object initializer, so an event built directly sends 0.
        /// </summary>
        [DataMember]
        public long Count { get; set; }

        [DataMember]
        public string Source { get; set; }

        public ErrorEvent(string exceptionType, Guid sourceId, string source, bool isTelrirexException)
            : base(EventType.Error)
        {
            ExceptionType = exceptionType;
            IsTelrirexException = isTelrirexException;
            SourceId = sourceId;
            Source = source;
        }
    }
}
