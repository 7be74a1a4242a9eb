// Stand-in for Telerik's Kendo.Mvc (UI for ASP.NET MVC), which NuGet does not serve: filters, sorts and
// pages a sequence as the grid's request asks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using Kendo.Mvc.UI;

namespace Kendo.Mvc.Extensions
{
    public static class QueryableExtensions
    {
        /// <summary>
        /// The request's Groups and Aggregates are ignored in this stub. Kendo groups the data and
        /// computes aggregates.
        /// </summary>
        public static DataSourceResult ToDataSourceResult(this IEnumerable enumerable, DataSourceRequest request)
        {
            var items = Filter(enumerable.Cast<object>(), request.Filters);
            var total = items.Count();
            items = Sort(items, request.Sorts);
            if (request.PageSize > 0)
            {
                items = items.Skip((Math.Max(request.Page, 1) - 1) * request.PageSize).Take(request.PageSize);
            }
            return new DataSourceResult { Data = items.ToList(), Total = total };
        }

        /// <summary>
        /// idSelector and parentIdSelector are ignored, so this gives a flat filtered list. Kendo
        /// uses them to build the tree.
        /// </summary>
        public static TreeDataSourceResult ToTreeDataSourceResult<TModel, T1, T2, TResult>(this IEnumerable<TModel> enumerable, DataSourceRequest request,
            Expression<Func<TModel, T1>> idSelector, Expression<Func<TModel, T2>> parentIdSelector, Func<TModel, TResult> selector)
        {
            var items = Sort(Filter(enumerable.Cast<object>(), request.Filters), request.Sorts).Cast<TModel>().ToList();
            return new TreeDataSourceResult { Data = items.Select(selector).ToList(), Total = items.Count };
        }

        private static IEnumerable<object> Filter(IEnumerable<object> items, IEnumerable<IFilterDescriptor> filters)
        {
            foreach (var filter in filters ?? Enumerable.Empty<IFilterDescriptor>())
            {
                items = items.Where(i => Matches(i, filter)).ToList();
            }
            return items;
        }

        private static bool Matches(object item, IFilterDescriptor filter)
        {
            if (filter is CompositeFilterDescriptor composite)
            {
                return composite.LogicalOperator == FilterCompositionLogicalOperator.Or
                    ? composite.FilterDescriptors.Any(f => Matches(item, f))
                    : composite.FilterDescriptors.All(f => Matches(item, f));
            }
            var descriptor = (FilterDescriptor)filter;
            // Values are compared as text, ignoring case, so a filter value of 1.0 does not match
            // a number 1. Kendo converts the value to the property's type.
            var value = Convert.ToString(item.GetType().GetProperty(descriptor.Member)?.GetValue(item)) ?? string.Empty;
            var wanted = Convert.ToString(descriptor.Value) ?? string.Empty;
            switch (descriptor.Operator)
            {
                case FilterOperator.IsNotEqualTo: return !string.Equals(value, wanted, StringComparison.OrdinalIgnoreCase);
                case FilterOperator.StartsWith: return value.StartsWith(wanted, StringComparison.OrdinalIgnoreCase);
                case FilterOperator.EndsWith: return value.EndsWith(wanted, StringComparison.OrdinalIgnoreCase);
                case FilterOperator.Contains: return value.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0;
                case FilterOperator.DoesNotContain: return value.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) < 0;
                default: return string.Equals(value, wanted, StringComparison.OrdinalIgnoreCase);
            }
        }

        private static IEnumerable<object> Sort(IEnumerable<object> items, IEnumerable<SortDescriptor> sorts)
        {
            IOrderedEnumerable<object> ordered = null;
            foreach (var sort in sorts ?? Enumerable.Empty<SortDescriptor>())
            {
                Func<object, object> key = i => i.GetType().GetProperty(sort.Member)?.GetValue(i);
                var descending = sort.SortDirection == ListSortDirection.Descending;
                ordered = ordered == null
                    ? (descending ? items.OrderByDescending(key) : items.OrderBy(key))
                    : (descending ? ordered.ThenByDescending(key) : ordered.ThenBy(key));
            }
            return ordered ?? items;
        }
    }
}
