using System;
using System.Reflection;
using System.Runtime.Serialization;
namespace Telrirex.Analytics.Models
{
    /// <summary>
    /// Internal Analytics event model for aggregated function counts during a report refresh/script run
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    internal class AggregatedFunctionEvent : EventModelBase
    {
        /// <summary>
        /// Gets or sets the Guid for the RunEvent bound to this function executation
        /// </summary>
        [DataMember]
        public Guid RunId { get; set; }

        /// <summary>
        /// Gets or sets the type of function
        /// </summary>
        [DataMember]
        public byte Type { get; set; }

        /// <summary>
        /// Gets or sets the name that directly identifies the function
        /// </summary>
        [DataMember]
        public string What { get; set; }

        /// <summary>
        /// Gets or sets the source type of the report option, if any
        /// </summary>
        [DataMember]
        public byte DataSourceType { get; set; }

        /// <summary>
        /// Gets or sets the primary table name of the data source, if any
        /// </summary>
        [DataMember]
        public string PrimaryTable { get; set; }

        /// <summary>
        /// Gets or sets the number of function occurances for this aggregated result (not length of results returned from function call)
        /// </summary>
        [DataMember]
        public int FunctionCount { get; set; }

        /// <summary>
        /// Gets or sets the total result length of all result sets
        /// </summary>
        [DataMember]
        public int TotalResultCount { get; set; }

        /// <summary>
        /// Gets or sets the maximum result length for this occurance
        /// </summary>
        [DataMember]
        public int MaxResultCount { get; set; }

        /// <summary>
        /// A Analytics event (<see cref="EventModelBase"/>) that indicates the aggregated occurances of a function during a run
        /// </summary>
        /// <param name="runId">Guid of the parent report run for this function</param>
        /// <param name="type">Type of function</param>
        /// <param name="what">Name for the function being called</param>
        /// <param name="dataSource">Type of the DataSource in use, if any</param>
        /// <param name="primaryTable">Primary table for the data source, if any</param>
        /// <param name="functionCount">Total count of occurances of this function during the run</param>
        /// <param name="totalResultCount">Total result object counts for all function calls to this function</param>
        /// <param name="maxResultCount">Maximum result object count across this function's occurances</param>
        public AggregatedFunctionEvent(Guid runId, byte type, string what, byte dataSource, string primaryTable, int functionCount, int totalResultCount, int maxResultCount) : base(EventType.Function)
        {
            // Links this aggregate to its run, so each function key yields one event per run.
            RunId = runId;
            Type = type;
            // What, DataSourceType and PrimaryTable together with Type form the aggregation key,
            // so two calls differing in any of them are counted separately.
            What = what;
            DataSourceType = dataSource;
            PrimaryTable = primaryTable;
            // FunctionCount is the number of calls, not rows; for three calls returning 10, 0 and
            // 5 results it is 3, with TotalResultCount 15 and MaxResultCount 10.
            FunctionCount = functionCount;
            // TotalResultCount is an int sum across calls, so a run with very large result sets
            // can overflow it.
            TotalResultCount = totalResultCount;
            MaxResultCount = maxResultCount;
        }
    }
}
