/*
 * Carries the outcome of running one query: start and end times, any exception, running and
 * skipped flags, source and target names, and row counts.
 */
using System;
using System.Runtime.Serialization;

namespace SelviZa.Stelvio.Core.Replication
{
    [DataContract(Namespace = "stelvio")]
    public class RunQueryResponse
    {
        [DataMember]
        public DateTimeOffset? End { get; set; }

        [DataMember]
        public Exception Exception { get; set; }

        [DataMember]
        public bool IsRunning { get; set; }

        [DataMember]
        public bool IsSkipped { get; set; }

        [DataMember]
        public string SourceName { get; set; }

        [DataMember]
        public DateTimeOffset? Start { get; set; }

        /// <summary>
        /// This property is not marked as a data member, so data-contract serialization leaves it
        /// out.
        /// </summary>
        public string StatusText { get; set; }

        [DataMember]
        public string TargetName { get; set; }

        [DataMember]
        public RunQueryStatistics Statistics { get; set; }
    }
}
