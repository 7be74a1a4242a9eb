// Stand-in for Telerik's Kendo.Mvc (UI for ASP.NET MVC), which NuGet does not serve: the grid request
// descriptors the web app reads and builds.
using System.Collections.Generic;
using System.ComponentModel;

namespace Kendo.Mvc
{
    public interface IFilterDescriptor
    {
    }

    /// <summary>
    /// Kendo's FilterOperator also has comparison operators such as IsLessThan and IsGreaterThan;
    /// only these six exist here.
    /// </summary>
    public enum FilterOperator
    {
        IsEqualTo,
        IsNotEqualTo,
        StartsWith,
        EndsWith,
        Contains,
        DoesNotContain
    }

    public enum FilterCompositionLogicalOperator
    {
        And,
        Or
    }

    public class FilterDescriptor : IFilterDescriptor
    {
        public string Member { get; set; }
        public FilterOperator Operator { get; set; }
        public object Value { get; set; }
    }

    public class CompositeFilterDescriptor : IFilterDescriptor
    {
        public FilterCompositionLogicalOperator LogicalOperator { get; set; }
        public IList<IFilterDescriptor> FilterDescriptors { get; set; } = new List<IFilterDescriptor>();
    }

    public class SortDescriptor
    {
        public string Member { get; set; }
        public ListSortDirection SortDirection { get; set; }
    }

    public class AggregateDescriptor
    {
        public string Member { get; set; }
    }

    public class GroupDescriptor : SortDescriptor
    {
    }
}
