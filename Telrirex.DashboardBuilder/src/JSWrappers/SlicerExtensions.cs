/*
 * Fills a JavaScript visual object with a slicer's member, hierarchy level, filter values and
 * relative-date settings, and returns that same object.
 */
using Awesomium.Core;
using Telrirex.Services.Shared.Models;
using System;
using System.Dynamic;
using System.Linq;

namespace Telrirex.DashboardBuilder.JSWrappers
{
    internal static class SlicerExtensions
    {
        public static JSObject ToJSObject(this Slicer slicer, JSObject jsVisual)
        {
            if (slicer == null)
                throw new ArgumentNullException(nameof(slicer));
            dynamic dynamicVisual = jsVisual;
            dynamicVisual.member = slicer.Member;
            dynamicVisual.hierarchyLevel = slicer.HierarchyLevel;
            dynamicVisual.slicerFilterValues = slicer.SlicerFilterValues.ToArray();
            dynamicVisual.isRelativeDateFilter = slicer.IsRelativeDateFilter;
            // Each available relative date filter is turned into its own JavaScript object through
            // its ToJSObject extension, and the results are collected into an array.
            dynamicVisual.availableRelativeDateFilters = slicer.AvailableRelativeDateFilters.Select(vp => vp.ToJSObject()).ToArray();
            return jsVisual;
        }
    }
}
