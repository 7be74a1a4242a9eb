/*
 * Describes one source table or script to replicate into a target, with its field mapping, delete
 * options and two filter lists, and is serialized as a data contract. The filter lists are turned
 * into trees on demand. Incremental runs reuse the rebuild filter unless that flag is switched
 * off.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelviZa.Stelvio.Core.Replication.Extensions;
using SelviZa.Stelvio.Core.Replication.Filtering;

namespace SelviZa.Stelvio.Core.Replication
{
    [DataContract(Namespace = "stelvio")]
    public class Query
    {
        [DataMember]
        public string CommandScript { get; set; }

        [DataMember]
        public int? DeleteUsingExistingNumberOfDaysBack { get; set; }

        [DataMember]
        public string TableName { get; set; }

        [DataMember]
        public string TargetName { get; set; }

        /// <summary>
        /// Shared comparer that checks the query's settings, including both filter lists in order.
        /// </summary>
        public static IEqualityComparer<Query> Comparer { get; } = new QueryEqualityComparer();

        public FilterNodeBase CreateIncrementalFilterTree()
        {
            // With the default value of true, the incremental filter list is ignored and the
            // rebuild filter drives both kinds of run.
            if (!ApplyRebuildFilterToIncremental)
            {
                return IncrementalFilter.BuildTree();
            }
            
            return CreateRebuildFilterTree();
        }

        public FilterNodeBase CreateRebuildFilterTree()
        {
            return RebuildFilter.BuildTree();
        }

        [DataMember]
        public bool ApplyRebuildFilterToIncremental { get; set; } = true;

        [DataMember]
        public bool DeleteUsingExisting { get; set; } = true;

        /// <summary>
        /// Get-only collections start empty and are filled in place rather than replaced.
        /// </summary>
        [DataMember]
        public List<QueryField> Fields { get; } = new List<QueryField>();

        [DataMember]
        public List<FilterCondition> IncrementalFilter { get; } = new List<FilterCondition>();

        [DataMember]
        public QueryReplicateMode? Mode { get; set; } = QueryReplicateMode.Default;

        [DataMember]
        public List<FilterCondition> RebuildFilter { get; } = new List<FilterCondition>();
    }
}
