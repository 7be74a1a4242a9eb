/*
 * Carries one aggregated row of function usage for a report run. The row holds the function's
 * identity fields, how many calls were seen, their summed result count and the largest single
 * result count. TelemetryManagerBase builds one of these per distinct function key when it logs a
 * run, and sends it as a Function event.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Telemetry.Models
{
    /// <summary>
    /// Event used to record every time an IFunction implementation class is called
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    class AggregatedFunctionEvent : EventModelBase
    {
        [DataMember]
        public Guid RunId { get; set; }

        [DataMember]
        public byte Type { get; set; }

        [DataMember]
        public string What { get; set; }

        [DataMember]
        public byte DataSourceType { get; set; }

        [DataMember]
        public string PrimaryTable { get; set; }

        /// <summary>
        /// The number of calls folded into this row. For example, three calls returning 4, 9 and 2
        /// give FunctionCount 3, TotalResultCount 15 and MaxResultCount 9.
        /// </summary>
        [DataMember]
        public int FunctionCount { get; set; }

        [DataMember]
        public int TotalResultCount { get; set; }

        [DataMember]
        public int MaxResultCount { get; set; }

        public AggregatedFunctionEvent(Guid runId, byte type, string what, byte dataSource, string primaryTable, int functionCount, int totalResultCount, int maxResultCount)
            : base(EventType.Function)
        {
            RunId = runId;
            Type = type;
            What = what;
            DataSourceType = dataSource;
            PrimaryTable = primaryTable;
            FunctionCount = functionCount;
            TotalResultCount = totalResultCount;
            MaxResultCount = maxResultCount;
        }

    }
}
