/*
 * Writes a range slicer's chart-association settings onto a JavaScript options object supplied by
 * the caller: the all-charts flag, the page-charts flag and an array of associated charts. It then
 * returns that same object.
 */
using Awesomium.Core;
using Telrirex.Services.Shared.Models;
using System;
using System.Dynamic;
using System.Linq;

namespace Telrirex.DashboardBuilder.JSWrappers
{
    internal static class RangeSlicerOptionsExtensions
    {
        public static JSObject ToJSObject(this RangeSlicerOptions rangeSlicerOptions, JSObject jsRangeSlicerOptions)
        {
            if (rangeSlicerOptions == null)
                throw new ArgumentNullException(nameof(rangeSlicerOptions));
            dynamic dynamicJSRangeSlicerOptions = jsRangeSlicerOptions;
            dynamicJSRangeSlicerOptions.associateAllCharts = rangeSlicerOptions.AssociateAllCharts;
            dynamicJSRangeSlicerOptions.associatePageCharts = rangeSlicerOptions.AssociatePageCharts;
            // ChartAssociations is enumerated once into a new array, so later changes to the
            // source collection do not reach the JavaScript object.
            dynamicJSRangeSlicerOptions.chartAssociations = rangeSlicerOptions.ChartAssociations.ToArray();
            return jsRangeSlicerOptions;
        }
    }
}
