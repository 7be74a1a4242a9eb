/*
 * Bundles a query with the parameters of one run: an optional date window, the fields that window
 * applies to, a task id, the last status and a progress sink. A companion comparer decides when
 * two requests describe the same run.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelviZa.Stelvio.Core.Connectors.Target;

namespace SelviZa.Stelvio.Core.Replication
{
    [DataContract(Namespace = "stelvio")]
    public class QueryRunRequest
    {
        private IReportProgress _reportProgress;

        public QueryRunRequest(Query query)
        {
            Query = query ?? throw new ArgumentNullException("query");
            // Both bounds are null, meaning no window, so IsFullRebuild reads true until a start
            // is set.
            DateRange = (null, null);
        }

        [DataMember]
        public (DateTimeOffset? Start, DateTimeOffset? End) DateRange { get; set; }

        [DataMember]
        public (string StartFieldName, string EndFieldName) DateRangeFields { get; set; }

        /// <summary>
        /// Only the start decides: a range of (null, someEnd) is still a full rebuild, while
        /// (start, null) is not.
        /// </summary>
        public bool IsFullRebuild => DateRange.Start == null;

        [DataMember]
        public Query Query { get; }

        /// <summary>
        /// The getter never returns null. When nothing, or null, was assigned, it creates a
        /// NullReportProgress and keeps it, so callers can report without null checks.
        /// </summary>
        public IReportProgress ReportProgress { get => _reportProgress ?? (_reportProgress = new NullReportProgress()); set => _reportProgress = value; }

        public string TaskId { get; set; }

        public ReplicationStatus ReplicationLastStatus { get; set; }
    }

    public sealed class QueryRunRequestEqualityComparer : IEqualityComparer<QueryRunRequest>
    {
        private readonly IEqualityComparer<Query> _queryEqualityComparer;

        /// <summary>
        /// With no argument it falls back to QueryEqualityComparer, so queries compare by content.
        /// </summary>
        public QueryRunRequestEqualityComparer(IEqualityComparer<Query> queryEqualityComparer = null)
        {
            _queryEqualityComparer = queryEqualityComparer ?? new QueryEqualityComparer();
        }

        public bool Equals(QueryRunRequest x, QueryRunRequest y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (ReferenceEquals(x, null))
            {
                return false;
            }

            if (ReferenceEquals(y, null))
            {
                return false;
            }

            if (x.GetType() != y.GetType())
            {
                return false;
            }

            // Equality covers the date range, range fields, task id and query content.
            // ReportProgress and ReplicationLastStatus are left out, so two requests that differ
            // only in those compare equal.
            return
                x.DateRange.Equals(y.DateRange) && 
                x.DateRangeFields.Equals(y.DateRangeFields) &&
                x.TaskId == y.TaskId && 
                _queryEqualityComparer.Equals(x.Query, y.Query);
        }

        public int GetHashCode(QueryRunRequest obj)
        {
            unchecked
            {
                // The tuples hash their elements with the default comparers, and the query part
                // uses the injected comparer, so the hash agrees with Equals.
                var hashCode = obj.DateRange.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.DateRangeFields.GetHashCode();
                hashCode = (hashCode * 397) ^ (obj.Query != null ? _queryEqualityComparer.GetHashCode(obj.Query) : 0);
                hashCode = (hashCode * 397) ^ (obj.TaskId != null ? obj.TaskId.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
