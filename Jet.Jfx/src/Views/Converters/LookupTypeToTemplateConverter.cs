/*
 * Chooses a DataTemplate for a lookup argument. It reads the ArgumentViewModel from the
 * DataContext of the second bound value and maps its LookupType to a named template resource. Each
 * name is resolved with TryFindResource, which searches the element, its ancestors and the
 * application resources. TryFindResource returns null when the key is not found, so a missing
 * resource yields a null template rather than an exception. The first bound value is never read;
 * it only takes part in the binding. A third value is read only for filter-style lookups.
 */
namespace Telrirex.Jfx.Views.Converters
{
    using System;
    using System.Globalization;
    using System.Reflection;
    using System.Windows;
    using Telrirex.Jfx.ViewModels;

    [Obfuscation(Exclude = true)]
    internal class LookupTypeToTemplateConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // At least two values are required before index 1 is read. Anything other than a
            // FrameworkElement whose DataContext is an ArgumentViewModel falls through to null.
            if (values.Length > 1)
            {
                var frameworkElement = values[1] as FrameworkElement;
                if (frameworkElement != null)
                {
                    var argument = frameworkElement.DataContext as ArgumentViewModel;
                    if (argument != null)
                    {
                        // Several lookup types share one template. For example, Table, Field and
                        // Codeunit all map to GeneralLookupTemplate, and Date and SingleDate both
                        // map to DateLookupTemplate.
                        switch (argument.LookupType)
                        {
                            case LookupTypes.DimensionFilter:
                                return frameworkElement.TryFindResource("TwoColumnFilterLookupTemplate");
                            case LookupTypes.Filter:
                            case LookupTypes.MultiCompany:
                                // The third bound value selects the layout. A null or empty string
                                // gives the single-column FilterLookupTemplate; any non-empty
                                // string gives the two-column template that DimensionFilter also
                                // uses.
                                if (string.IsNullOrEmpty(values[2] as string))
                                {
                                    return frameworkElement.TryFindResource("FilterLookupTemplate");
                                }
                                return frameworkElement.TryFindResource("TwoColumnFilterLookupTemplate");
                            case LookupTypes.NonMeasure:
                                return frameworkElement.TryFindResource("CubeNonMeasureLookupTemplate");
                            case LookupTypes.Table:
                            case LookupTypes.Field:
                            case LookupTypes.NumericField:
                            case LookupTypes.FlowFilterField:
                            case LookupTypes.Company:
                            case LookupTypes.Binary:
                            case LookupTypes.FlowField:
                            case LookupTypes.Slicers:
                            case LookupTypes.Boolean:
                            case LookupTypes.Codeunit:
                            case LookupTypes.CodeunitFunction:
                            case LookupTypes.Measure:
                            case LookupTypes.BudgetValue:
                            case LookupTypes.DataView:
                                return frameworkElement.TryFindResource("GeneralLookupTemplate");
                            case LookupTypes.Date:
                            case LookupTypes.SingleDate:
                                return frameworkElement.TryFindResource("DateLookupTemplate");
                            case LookupTypes.LinkTable:
                                return frameworkElement.TryFindResource("LinkTableLookupTemplate");
                            case LookupTypes.LinkFilter:
                                return frameworkElement.TryFindResource("LinkFilterLookupTemplate");
                            case LookupTypes.FilterField:
                                return frameworkElement.TryFindResource("FilterFieldLookupTemplate");
                            case LookupTypes.Keyword:
                            case LookupTypes.DataSource:
                            case LookupTypes.Key:
                            case LookupTypes.BudgetDimension:
                                return frameworkElement.TryFindResource("TwoColumnLookupTemplate");
                            // Any LookupType without a case, including values added to the enum
                            // later, gets EmptyLookupTemplate. Only this branch casts to
                            // DataTemplate, so a resource of another type under that key yields
                            // null.
                            default:
                                return frameworkElement.TryFindResource("EmptyLookupTemplate") as DataTemplate;
                        }
                    }
                }
            }
            return null;
        }
        
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
