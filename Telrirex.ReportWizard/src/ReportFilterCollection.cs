/*
 * Holds report filters keyed by their Field text, at most one per field. It keeps running counts
 * of sort fields and report options, so HasSortFields and HasReportOptions need no scan. Add and
 * Remove are the only places those counts change, and each reads the filter's flags at that
 * moment. Equality compares the filters field by field and does not depend on enumeration order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Telrirex.Data.Shared;

namespace Telrirex.ReportWizard
{
    internal class ReportFilterCollection : IEnumerable<ReportFilter>
    {
        /// <summary>
        /// Created on first use by Filters; keys use the dictionary's default case-sensitive string
        /// comparison.
        /// </summary>
        private Dictionary<string, ReportFilter> myFilters;

        private Dictionary<string, ReportFilter> Filters
        {
            get { return myFilters ?? (myFilters = new Dictionary<string, ReportFilter>()); }
        }

        public bool HasSortFields
        {
            get { return SortFieldCount > 0; }
        }

        private int SortFieldCount { get; set; }

        private IEnumerable<ReportFilter> ReportFilters { get { return Filters.Values; } }

        public bool HasReportOptions
        {
            get { return ReportOptionsCount > 0; }
        }

        public int ReportOptionsCount { get; private set; }

        public ReportFilter this[string filterField]
        {
            get
            {
                // Returns null rather than throwing for a null, empty or unknown field.
                if (string.IsNullOrEmpty(filterField) || !Filters.ContainsKey(filterField))
                {
                    return null;
                }

                return Filters[filterField];
            }
        }

        public int Count
        {
            get { return Filters.Keys.Count; }
        }

        public void Add(ReportFilter filter)
        {
            // A second filter for a field already present is dropped silently, and the first
            // filter and the counters stay unchanged.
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

        public bool Remove(string filterField)
        {
            // The counters are decremented from the stored filter's current flags before the
            // filter is removed.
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
            // Dictionary.ContainsKey throws ArgumentNullException for a null key, unlike the
            // indexer above, which returns null.
            return Filters.ContainsKey(filterField);
        }

        public IEnumerator<ReportFilter> GetEnumerator()
        {
            return Filters.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Filters.Values.GetEnumerator();
        }

        #region Equality Members

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj) || GetType() != obj.GetType())
            {
                return false;
            }

            ReportFilterCollection other = (ReportFilterCollection)obj;

            // Because keys are unique, equal counts plus every field here matching in the other
            // means both collections hold exactly the same fields.
            if (Count != other.Count)
            {
                return false;
            }

            foreach (ReportFilter filter in ReportFilters)
            {
                if (!other.Contains(filter.Field))
                {
                    return false;
                }

                ReportFilter otherFilter = other[filter.Field];
                if (!filter.Equals(otherFilter))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            int hashCode = 0;
            // XOR over the filters gives the same result whatever order the dictionary enumerates
            // them in, which matches the order-free Equals.
            foreach (ReportFilter filter in ReportFilters)
            {
                hashCode ^= filter.GetHashCode();
            }

            return hashCode;
        }

        #endregion
    }
}
