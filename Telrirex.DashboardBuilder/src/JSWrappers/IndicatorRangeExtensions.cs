/*
 * Copies an IndicatorRange's icon, font color, background color and threshold onto a new Awesomium
 * JSObject under camelCase property names for the JavaScript side.
 */
using Awesomium.Core;
using Telrirex.Services.Shared.Models;
using System;

namespace Telrirex.DashboardBuilder.JSWrappers
{
    internal static class IndicatorRangeExtensions
    {
        #region ToJSObject Methods

        public static JSObject ToJSObject(this IndicatorRange indicatorRange)
        {
            if (indicatorRange == null)
            {
                throw new ArgumentNullException(nameof(indicatorRange));
            }

            // A null range throws above instead of producing an empty object, so every object
            // returned carries all four properties.
            var jsIndicatorRange = new JSObject();
            dynamic dynJSIndicatorRange = jsIndicatorRange;

            dynJSIndicatorRange.icon = indicatorRange.Icon;
            dynJSIndicatorRange.fontColor = indicatorRange.FontColor;
            dynJSIndicatorRange.backgroundColor = indicatorRange.BackgroundColor;
            dynJSIndicatorRange.threshold = indicatorRange.Threshold;

            return jsIndicatorRange;
        }

        #endregion ToJSObject Methods
    }
}
