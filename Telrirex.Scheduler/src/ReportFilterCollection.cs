/*
 * Keeps report filters keyed by field name, at most one per field, and keeps running counts of
 * sort fields and report options. The counts change only in Add and Remove, using each filter's
 * flags as they are at that moment, so changing a flag on a filter already stored does not change
 * them. Equality matches filters field by field, whatever the order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Telrirex.Scheduler
{
    class ReportFilterCollection : IEnumerable<ReportFilter>
    {
        #region Properties and Fields
        /// <summary>
        /// Created on first read through Filters, so the collection starts empty without
        /// allocating.
        /// </summary>
        private Dictionary<string, ReportFilter> myFilters;
        private Dictionary<string, ReportFilter> Filters
        {
            get { return myFilters ?? (myFilters = new Dictionary<string, ReportFilter>()); }
        }

        private int SortFieldCount { get; set; }

        private IEnumerable<ReportFilter> ReportFilters { get { return Filters.Values; } }

        public bool HasSortFields { get { return SortFieldCount > 0; } }

        public bool HasReportOptions { get { return ReportOptionsCount > 0; } }

        public int ReportOptionsCount { get; private set; }

        /// <summary>
        /// Returns null for a null, empty or unknown field instead of throwing.
        /// </summary>
        public ReportFilter this[string filterField]
        {
            get
            {
                if (string.IsNullOrEmpty(filterField) || !Filters.ContainsKey(filterField))
                    return null;
                return Filters[filterField];
            }
        }

        public int Count
        {
            get { return Filters.Keys.Count; }
        }
        #endregion

        #region Functions
        /// <summary>
        /// A filter whose field is already present is ignored: the first one stays and the counts
        /// do not change.
        /// </summary>
        public void Add(ReportFilter filter)
        {
            if (!Contains(filter.Field))
            {
                if (filter.IsSortField)
                {
                    SortFieldCount++;
                }

                if (filter.IsReportOption)
                {
                    ReportOptionsCount++;
                }

                Filters.Add(filter.Field, filter);
            }
        }

        /// <summary>
        /// Decrements the counts using the stored filter's flags; an unknown field returns false
        /// and changes nothing.
        /// </summary>
        public bool Remove(string filterField)
        {
            if (Contains(filterField))
            {
                ReportFilter filter = this[filterField];

                if (filter.IsSortField)
                {
                    SortFieldCount--;
                }

                if (filter.IsReportOption)
                {
                    ReportOptionsCount--;
                }

                return Filters.Remove(filterField);
            }

            return false;
        }

        public bool Contains(string filterField)
        {
            return Filters.ContainsKey(filterField);
        }

        // this does not allow me to remove any items during the iteration
        public IEnumerator<ReportFilter> GetEnumerator()
        {
            return Filters.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Filters.Values.GetEnumerator();
        }

        #endregion
        #region Equality Functions

        /// <summary>
        /// Equal when both hold the same number of filters and each field maps to an equal
        /// ReportFilter. The running counts are not compared, and order does not matter.
        /// </summary>
        public override bool Equals(Object obj)
        {
            // If parameter is null return false.
            if (obj == null || GetType() != obj.GetType())
                return false;

            ReportFilterCollection filters = (ReportFilterCollection)obj;

            if (Count != filters.Count)
                return false;

            foreach (ReportFilter filter in ReportFilters)
            {
                if (!filters.Contains(filter.Field))
                {
                    return false;
                }
                else
                {
                    ReportFilter filterToCompare = filters[filter.Field];
                    if (!filter.Equals(filterToCompare))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// XOR of each filter's hash, so it does not depend on order; an empty collection hashes to
        /// 0.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            foreach (ReportFilter filter in ReportFilters)
            {
                hash = hash ^ filter.GetHashCode();
            }
            return hash;
        }
        #endregion
    }
}
