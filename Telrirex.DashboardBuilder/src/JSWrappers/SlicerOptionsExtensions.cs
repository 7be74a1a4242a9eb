/*
 * Copies a SlicerOptions model's settings onto a JSObject the caller passes in, writing them as
 * camelCase properties, and returns that same object so calls can be chained.
 */
using System;
using System.Linq;
using Awesomium.Core;

using JSObject = Awesomium.Core.JSObject;
using SlicerOptions = Telrirex.Services.Shared.Models.SlicerOptions;

namespace Telrirex.DashboardBuilder.JSWrappers
{
    static class SlicerOptionsExtensions
    {
        public static JSObject ToJSObject(this SlicerOptions slicerOptions, JSObject jsSlicerOptions)
        {
            if (slicerOptions == null) { throw new ArgumentNullException("slicerOptions"); }

            // Dynamic binding lets each assignment add or overwrite a property of that name on the
            // caller's object, which is filled in place rather than copied.
            dynamic jsOptions = jsSlicerOptions;
            jsOptions.allowMultiSelect = slicerOptions.AllowMultiSelect;
            jsOptions.showSearchBox = slicerOptions.ShowSearchBox;
            jsOptions.associateAllCharts = slicerOptions.AssociateAllCharts;
            jsOptions.associatePageCharts = slicerOptions.AssociatePageCharts;
            // LINQ ToArray takes a snapshot of the associations at this moment, and a null
            // ChartAssociations throws here.
            jsOptions.chartAssociations = slicerOptions.ChartAssociations.ToArray();
            // The enum is sent as its integer value, so script code must compare numbers, not
            // names.
            jsOptions.displayType = (int)slicerOptions.DisplayType;
            jsOptions.columnDisplayCount = slicerOptions.ColumnDisplayCount;

            return jsSlicerOptions;
        }
    }
}
