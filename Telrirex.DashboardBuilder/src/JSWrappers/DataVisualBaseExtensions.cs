namespace Telrirex.DashboardBuilder.JSWrappers
{
    using System;
    using System.Linq;
    using Services.Shared.Models;
    using Awesomium.Core;

    /// <summary>   A data visual base extensions. </summary>
    internal static class DataVisualBaseExtensions
    {
        /// <summary>   A Jet.Services.Shared.Models.DataVisualBase extension method that converts a visual to a JSObject. </summary>
        /// <exception cref="ArgumentNullException">   Thrown when one or more required arguments are null. </exception>
        /// <param name="visual">   The visual to act on. </param>
        /// <returns>   visual as a JSObject. </returns>
        public static JSObject ToJSObject(this Services.Shared.Models.DataVisualBase visual, JSObject jsVisual)
        {
            if (visual == null)
            {
                throw new ArgumentNullException("visual");
            }

            // Shared filter, sort, limit and option fields are set before the type-specific step,
            // which adds to this same object.
            dynamic dynamicVisual = jsVisual;
            dynamicVisual.measureFilters = visual.MeasureFilters.Select(f => f.ToJSObject()).ToArray();
            dynamicVisual.dimensionFilters = visual.DimensionFilters.Select(f => f.ToJSObject()).ToArray();

            // Optional parts are only set when present, so the script sees a missing property
            // rather than null.
            if (visual.MeasureSortMember != null)
            {
                dynamicVisual.measureSortMember = visual.MeasureSortMember.ToJSObject();
            }

            if (visual.Limit != null)
            {
                dynamicVisual.limit = visual.Limit.ToJSObject();
            }

            dynamicVisual.dimensionSortMembers = visual.DimensionSortMembers.Select(s => s.ToJSObject()).ToArray();

            if (visual.DataVisualOptions != null)
            {
                dynamicVisual.options = visual.DataVisualOptions.ToJSObject();
            }

            // Dispatch goes by VisualType, not by runtime type, so a visual whose VisualType
            // disagrees with its class throws an InvalidCastException on the cast.
            if (visual.VisualType == VisualType.Chart || visual.VisualType == VisualType.RangeSlicer)
            {
                return ((ChartBase)visual).ToJSObject(jsVisual);
            }
            else if (visual.VisualType == VisualType.Slicer)
            {
                return ((Slicer)visual).ToJSObject(jsVisual);
            }
            else if (visual.VisualType == VisualType.DataGrid)
            {
                return ((DataGrid)visual).ToJSObject(jsVisual);
            }
            else if (visual.VisualType == VisualType.PerformanceTile)
            {
                return ((PerformanceTile)visual).ToJSObject(jsVisual);
            }

            // Any other visual type returns null even though the shared fields above were already
            // written onto the script object.
            return null;
        }
    }
}
