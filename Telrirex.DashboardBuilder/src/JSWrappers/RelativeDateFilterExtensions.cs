/*
 * Builds a JavaScript filter for a relative date filter by first creating the base cube-level
 * filter object, then adding the relative date type as its integer enum value.
 */
using Awesomium.Core;
using Telrirex.Services.Shared.Models;
using System;
using System.Dynamic;

namespace Telrirex.DashboardBuilder.JSWrappers
{
    internal static class RelativeDateFilterExtensions
    {
        public static JSObject ToJSObject(this RelativeDateFilter filter)
        {
            if (filter == null)
                throw new ArgumentNullException(nameof(filter));
            var jsFilter = CubeLevelFilterExtensions.ToJSObject(filter);
            dynamic dynamicFilter = jsFilter;
            dynamicFilter.relativeDateFilterType = (int)filter.RelativeDateFilterType;
            return dynamicFilter;
        }
    }
}
