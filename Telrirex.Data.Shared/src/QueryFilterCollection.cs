/*
 * Keeps QueryFilter items in the base class's FilterPairs list, filling in a default query for the
 * two-argument form and copying queries in CopyTo.
 */
using System.Runtime.Serialization;
using GartaDex;

namespace Telrirex.Data.Shared
{
    /// <summary>
    /// Collection of <see cref="QueryFilter"/> objects.
    /// </summary>
    [DataContract]
    [KnownType(typeof(QueryFilter))]
    internal class QueryFilterCollection : FilterCollectionBase<string>
    {
        public void Add(string filterField, string defaultFilterValue, IQuery query, bool isTotalingAccountFilter = false)
        {
            this.FilterPairs.Add(new QueryFilter(filterField, defaultFilterValue, query, isTotalingAccountFilter));
        }

        public override void Add(string filterField, string defaultFilterValue)
        {
            // Supplies a fresh value-type QueryInfo, so every pair added this way passes the
            // QueryFilter check that rejects a null query.
            this.Add(filterField, defaultFilterValue, new QueryInfo(QueryTypes.Value), false);
        }

        public virtual void CopyTo(QueryFilterCollection filterCollection)
        {
            // Clears the target first, so it ends up holding only copies of this collection's
            // filters.
            filterCollection.Clear();
            foreach (QueryFilter queryFilter in FilterPairs)
            {
                filterCollection.Add(queryFilter.Field, queryFilter.Value, queryFilter.Query.Clone(), queryFilter.IsTotalingAccountFilter);
            }
        }
    }
}
