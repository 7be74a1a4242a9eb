using System;
using System.Runtime.Serialization;
using GartaDex;

namespace Telrirex.Data.Shared
{
    /// <summary>
    /// Represents a query search object.
    /// </summary>
    [DataContract]
    [KnownType(typeof(QueryInfo))]
    internal class QueryFilter : StringFilterPair
    {
        /// <summary>
        /// The nested query is serialized with the filter; the KnownType on the class lets a
        /// QueryInfo be read back through the IQuery member.
        /// </summary>
        [DataMember]
        private IQuery myQuery;

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryFilter"/> class.
        /// </summary>
        /// <param name="filterField">The filter field.</param>
        /// <param name="defaultFilterValue">The filter value.</param>
        /// <param name="query"></param>
        /// <param name="isTotalingAccountFilter">TRUE if this is a filter for a totaling account on an income statement.</param>
        /// <exception cref="EmptyFilterFieldException"><paramref name="filterField"/> is null or empty.</exception>
        /// <exception cref="EmptyFilterException"><paramref name="defaultFilterValue"/> is null or empty.</exception>
        public QueryFilter(string filterField, string defaultFilterValue, IQuery query, bool isTotalingAccountFilter = false)
            : base(filterField, defaultFilterValue)
        {
            // The base constructor has already run with these arguments, so these checks guard
            // this class's own rule and not the base's.
            if (string.IsNullOrEmpty(filterField))
            {
                throw new EmptyFilterFieldException();
            }

            if (string.IsNullOrEmpty(defaultFilterValue))
            {
                throw new EmptyFilterException(filterField);
            }

            // A null query is rejected here, but the Query setter accepts null; Equals and
            // GetHashCode would then throw.
            this.myQuery = query ?? throw new ArgumentNullException(nameof(query));
            this.IsTotalingAccountFilter = isTotalingAccountFilter;
        }

        /// <summary>
        /// Gets or sets a QueryInfo object.
        /// </summary>
        public IQuery Query
        {
            get { return this.myQuery; }
            set { this.myQuery = value; }
        }

        [DataMember]
        public bool IsTotalingAccountFilter { get; private set; }

        /// <summary>
        /// Indicates if the specified filter object is equal to this one.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>True if the filters are the same, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            // The type check above ensures the cast succeeds and that subclasses never compare
            // equal to this type.
            var compare = (QueryFilter)obj;

            if (!base.Equals(compare))
            {
                return false;
            }

            // The nested query is compared by value through its own Equals, so two separately
            // built but identical queries match.
            if (!this.Query.Equals(compare.Query))
            {
                return false;
            }

            if (this.IsTotalingAccountFilter != compare.IsTotalingAccountFilter)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the hash code for this object.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // Equal filters give equal base, query and flag hashes, so XOR keeps the hash
            // consistent with Equals.
            return 0 ^ base.GetHashCode() ^ this.Query.GetHashCode() ^ IsTotalingAccountFilter.GetHashCode();
        }
    }
}
