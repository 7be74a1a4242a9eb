// Stand-in for Telerik's Kendo.Mvc (UI for ASP.NET MVC), which NuGet does not serve: the grid request,
// its model binder and the result sent back to the grid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web.Mvc;

namespace Kendo.Mvc.UI
{
    public class DataSourceRequest
    {
        public int Page { get; set; }
        public int PageSize { get; set; }
        public IList<SortDescriptor> Sorts { get; set; } = new List<SortDescriptor>();
        public IList<IFilterDescriptor> Filters { get; set; } = new List<IFilterDescriptor>();
        public IList<GroupDescriptor> Groups { get; set; } = new List<GroupDescriptor>();
        public IList<AggregateDescriptor> Aggregates { get; set; } = new List<AggregateDescriptor>();
    }

    public class DataSourceResult
    {
        public IEnumerable Data { get; set; }
        public int Total { get; set; }
        public object Errors { get; set; }
    }

    public class TreeDataSourceResult : DataSourceResult
    {
    }

    /// <summary>Binds "page", "pageSize", "sort" (Member-asc~Member-desc) and "filter"
    /// (member~operator~'value', parts joined by ~and~ / ~or~) as the Kendo grid sends them.</summary>
    public class DataSourceRequestAttribute : CustomModelBinderAttribute
    {
        public override IModelBinder GetBinder() => new DataSourceRequestModelBinder();
    }

    public class DataSourceRequestModelBinder : IModelBinder
    {
        public object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            string Value(string key) => bindingContext.ValueProvider.GetValue(key)?.AttemptedValue;
            var request = new DataSourceRequest();
            int.TryParse(Value("page"), out var page);
            int.TryParse(Value("pageSize"), out var pageSize);
            request.Page = page;
            request.PageSize = pageSize;
            // Sort entries come in as Member-dir joined by ~. Only "desc" gives Descending, and
            // anything else or a missing direction gives Ascending, as in Kendo's format.
            foreach (var sort in (Value("sort") ?? "").Split(new[] { '~' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = sort.Split('-');
                request.Sorts.Add(new SortDescriptor
                {
                    Member = parts[0],
                    SortDirection = parts.Length > 1 && parts[1] == "desc" ? ListSortDirection.Descending : ListSortDirection.Ascending
                });
            }
            // Group and aggregate parameters are not read in this stub, so Groups and Aggregates
            // stay empty. Kendo's binder fills them.
            var filter = ParseFilter(Value("filter"));
            if (filter != null)
            {
                request.Filters.Add(filter);
            }
            return request;
        }

        private static IFilterDescriptor ParseFilter(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            text = text.Trim('(', ')');
            // One ~or~ anywhere makes the whole flat list Or, and nested parentheses are
            // flattened. Kendo's binder keeps nested groups.
            var logical = text.Contains("~or~") ? FilterCompositionLogicalOperator.Or : FilterCompositionLogicalOperator.And;
            var parts = text.Split(new[] { "~and~", "~or~" }, StringSplitOptions.RemoveEmptyEntries);
            var descriptors = parts.Select(p => p.Trim('(', ')').Split(new[] { '~' }, 3))
                .Where(p => p.Length == 3)
                .Select(p => (IFilterDescriptor)new FilterDescriptor { Member = p[0], Operator = ParseOperator(p[1]), Value = p[2].Trim('\'') })
                .ToList();
            if (descriptors.Count == 1)
            {
                return descriptors[0];
            }
            return new CompositeFilterDescriptor { LogicalOperator = logical, FilterDescriptors = descriptors };
        }

        private static FilterOperator ParseOperator(string op)
        {
            switch (op)
            {
                case "neq": return FilterOperator.IsNotEqualTo;
                case "startswith": return FilterOperator.StartsWith;
                case "endswith": return FilterOperator.EndsWith;
                case "contains": return FilterOperator.Contains;
                case "doesnotcontain": return FilterOperator.DoesNotContain;
                // Other operators, such as lt, gte or isnull, fall back to IsEqualTo in this stub.
                // Kendo maps each of them to its own comparison.
                default: return FilterOperator.IsEqualTo;
            }
        }
    }
}
