/*
 * Turns a list of array-valued filters into per-field filter lists and hands them to
 * NavArrayFilterIterator, whose enumerator is returned as is. The constructor first rewrites empty
 * strings in the callers' arrays in place to "@@". Each enumeration then re-partitions every
 * filter. Consecutive values that tokenize as a single literal are joined with "|" into strings
 * kept under MaxFilterLength characters. Any other value, including every "@@"-prefixed one, stays
 * as its own entry, and input order is kept.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telrirex.Data.Shared;

namespace Telrirex.Data.Nav
{
    internal class NavWebServiceArrayFilterIterator : IEnumerable<NavFilterInfo<string>[]>
    {
        const int MaxFilterLength= 256;

        IList<NavFilterInfo<string[]>> Filters { get; set; }

        public NavWebServiceArrayFilterIterator(IList<NavFilterInfo<string[]>> filters)
        {
            if(filters == null)
            {
                throw new ArgumentNullException("filters");
            }

            Filters = filters;
            HandleEmptyStrings();
        }

        public IEnumerator<NavFilterInfo<string>[]> GetEnumerator()
        {
            var iterator = new NavArrayFilterIterator(PartitionFilters());
            return iterator.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
             return GetEnumerator();
        }
        
        /// <summary>
        /// Writes straight into each filter's Value array, so callers see the change. Every filter
        /// must have a non-null Value, or the Length check throws.
        /// </summary>
        void HandleEmptyStrings()
        {
            foreach (var filterValues in Filters.Select(f => f.Value))
            {
                for (int i = 0; i < filterValues.Length; ++i)
                {
                    if (filterValues[i] == String.Empty)
                        filterValues[i] = "@@";
                }
            }
        }

        List<NavFilterInfo<string[]>> PartitionFilters()
        {
            return Filters.Select(filter => new { filter, partitionedFilterValues = PartitionArrayFilter(filter) })
                          .Select(a => new NavFilterInfo<string[]>(a.filter.Field, a.partitionedFilterValues.ToArray(), false))
                          .ToList();
        }

        /// <summary>
        /// Example with literals L1 and L2, non-literal X and literal L3: the result is "L1|L2", X,
        /// "L3". The final run is added here because no later value is left to flush it.
        /// </summary>
        List<string> PartitionArrayFilter(NavFilterInfo<string[]> filter)
        {
            var partitionedFilter = new StringBuilder();
            var inOrFilter = false;
            var partitionedFilters = new List<string>();

            foreach (var filterValue in filter.Value)
                PartitionFilterValue(filterValue, partitionedFilter, partitionedFilters, ref inOrFilter);

            if (inOrFilter)
                partitionedFilters.Add(partitionedFilter.ToString());

            return partitionedFilters;
        }  
        
        void PartitionFilterValue(string filterValue, StringBuilder partitionedFilter, List<string> partitionedFilters, ref bool inOrFilter)
        {
            // Values starting with "@@", which include the empty strings rewritten in the
            // constructor, bypass joining even when they tokenize as a single literal.
            if (FilterIsLiteral(filterValue) && !filterValue.StartsWith("@@"))
            {
                PartitionLiteralFilterValue(filterValue, partitionedFilter, partitionedFilters, ref inOrFilter);
            }
            else
            {
                // Flushes the pending run before adding the non-literal value, so the output order
                // matches the input order.
                if (inOrFilter)
                {
                    inOrFilter = false;
                    partitionedFilters.Add(partitionedFilter.ToString());
                    partitionedFilter.Clear();
                }

                partitionedFilters.Add(filterValue);
            }
        }

        bool FilterIsLiteral(string filter)
        {
            var tokenizer = new FilterTokenizer(filter);

            // True only when the tokenizer yields exactly one token and that token is a Literal.
            if (tokenizer.MoveNext() && (tokenizer.Token.TokenType == FilterTokenType.Literal) && !tokenizer.MoveNext())
                return true;

            return false;
        }       
        
        void PartitionLiteralFilterValue(string filterValue, StringBuilder partitionedFilter, List<string> partitionedFilters, ref bool inOrFilter)
        {
            // The "|" separator is not counted. With 250 pending characters, a 5-character value
            // passes (255 < 256) and the joined string reaches 256 characters. A 6-character value
            // fails (256 is not below 256), which flushes the pending run and starts a new one.
            if (MaxFilterLength > (partitionedFilter.Length + filterValue.Length))
            {
                inOrFilter = true;

                if (partitionedFilter.Length > 0)
                    partitionedFilter.Append("|");

                partitionedFilter.Append(filterValue);
            }
            else
            {
                // inOrFilter is only true once something has been appended, so the flushed run is
                // never empty. A value of 256 or more characters still starts its own run and is
                // flushed whole by the next literal.
                if (inOrFilter)
                    partitionedFilters.Add(partitionedFilter.ToString());
                inOrFilter = true;
                partitionedFilter.Clear();
                partitionedFilter.Append(filterValue);
            }
        }
    }  
}
