/*
 * Copies a range slicer's filter values, selection start and end, last dimension and last category
 * count onto a JavaScript visual object supplied by the caller, and returns that same object
 * rather than a new one.
 */
using Awesomium.Core;
using Telrirex.Services.Shared.Models;
using System;
using System.Dynamic;
using System.Linq;

namespace Telrirex.DashboardBuilder.JSWrappers
{
    internal static class RangeSlicerExtensions
    {
        public static JSObject ToJSObject(this RangeSlicer rangeSlicer, JSObject jsVisual)
        {
            if (rangeSlicer == null)
                throw new ArgumentNullException(nameof(rangeSlicer));
            dynamic dynamicVisual = jsVisual;
            // The filter values are copied into a new array when assigned.
            dynamicVisual.slicerFilterValues = rangeSlicer.SlicerFilterValues.ToArray();
            dynamicVisual.selectionStart = rangeSlicer.SelectionStart;
            dynamicVisual.selectionEnd = rangeSlicer.SelectionEnd;
            dynamicVisual.lastDimension = rangeSlicer.LastDimension;
            dynamicVisual.lastCategoryCount = rangeSlicer.LastCategoryCount;
            return jsVisual;
        }
    }
}
