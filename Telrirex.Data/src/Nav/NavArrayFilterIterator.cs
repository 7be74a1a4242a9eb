/*
 * Expands filters that each hold several string values into every combination that picks one value
 * per filter. Each combination is an array of single-value filters, and GetEnumerator builds the
 * full list eagerly on every call.
 */
using Telrirex.Data.Shared;
using System;
using System.Collections.Generic;

namespace Telrirex.Data.Nav
{
    internal class NavArrayFilterIterator : IEnumerable<NavFilterInfo<string>[]>
    {
        private IList<NavFilterInfo<string[]>> Filters { get; set; }

        public NavArrayFilterIterator(IList<NavFilterInfo<string[]>> filters)
        {
            Filters = filters;
        }

        public IEnumerator<NavFilterInfo<string>[]> GetEnumerator()
        {
            var combos = new List<NavFilterInfo<string>[]>();
            AddFilters(combos, new Stack<NavFilterInfo<string>>(), 0);
            return combos.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Pushes each value of the filter at index, recurses to the next filter, then pops.
        /// Stack.ToArray puts the top first, so each array lists filters in reverse order. For
        /// example, {A:[1,2], B:[x]} yields [B=x, A=1] and [B=x, A=2]. No filters yields one empty
        /// array, and a filter with no values yields none.
        /// </summary>
        private void AddFilters(List<NavFilterInfo<string>[]> combos, Stack<NavFilterInfo<string>> current, int index)
        {
            if (index >= Filters.Count)
            {
                combos.Add(current.ToArray());
            }
            else
            {
                foreach (var str in Filters[index].Value)
                {
                    current.Push(new NavFilterInfo<string>(Filters[index].Field, str, false));
                    AddFilters(combos, current, index + 1);
                    current.Pop();
                }
            }
        }
    }
}
