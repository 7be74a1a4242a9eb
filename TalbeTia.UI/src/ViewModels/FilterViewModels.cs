using System.Reflection;

namespace TalbeTia.UI.ViewModels
{
    /// <summary>
    /// How a filter compares: equal to one value, not equal to it, or between two values.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum FilterOperator
    {
        Equals,
        NotEquals,
        Between
    }

    /// <summary>
    /// A filter row that FilterControl edits.
    /// </summary>
    public interface IFilterViewModel
    {
        FilterOperator Operator { get; set; }
    }

    /// <summary>
    /// The value lookup behind FilterLookupControl: dates get a calendar, other fields a list.
    /// </summary>
    public interface IFilterValueLookupViewModel
    {
        bool IsDateField { get; }

        string SelectedValue { get; set; }
    }

    /// <summary>
    /// A window's view model that is told while one of its lookups is open.
    /// </summary>
    public interface ILookupViewModel
    {
        bool IsLookupInProgress { get; set; }
    }
}
