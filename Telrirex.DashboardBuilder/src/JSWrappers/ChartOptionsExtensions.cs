/*
 * Copies a chart options model onto a JavaScript object supplied by the caller, using dynamic
 * member assignment on an Awesomium JSObject. The general method writes the fields common to every
 * chart, then checks the runtime type and hands the same object to the cartesian or bubble method
 * to add their own fields. Every method changes the object it is given and returns that same
 * object, so the caller's reference already holds the result.
 */
using System;
using System.Linq;
using Awesomium.Core;
using Telrirex.Services.Shared.Models;

namespace Telrirex.DashboardBuilder.JSWrappers
{
    internal static class ChartOptionsExtensions
    {
        public static JSObject ToJSObject(this ChartOptions chartOptions, JSObject jsChartOptions)
        {
            // Dynamic dispatch lets each assignment become a named property on the JavaScript
            // object. A null chartOptions fails on the first read, because this method has no
            // argument check.
            dynamic jsObject = jsChartOptions;
            jsObject.categoryAxisTitle = chartOptions.CategoryAxisTitle;
            jsObject.showCategoryAxisTitle = chartOptions.ShowCategoryAxisTitle;
            jsObject.valueAxisTitle = chartOptions.ValueAxisTitle;
            jsObject.showValueAxisTitle = chartOptions.ShowValueAxisTitle;
            // Enums go across as their integer values, so script code compares numbers, not names.
            jsObject.legendPlacement = (int)chartOptions.LegendPlacement;
            // Each label is converted and the sequence is materialised into an array, which the
            // script side receives as a list; a null DataLabels collection makes Select throw.
            jsObject.dataLabels = chartOptions.DataLabels.Select(dl => dl.ToJSObject()).ToArray();

            // The common fields must be written before this check, because the subtype methods add
            // only their own fields.
            var cartesianChartOptions = chartOptions as CartesianChartOptions;
            if (cartesianChartOptions != null)
            {
                return cartesianChartOptions.ToJSObject(jsChartOptions);
            }

            var pieChartOptions = chartOptions as PieChartOptions;
            if (pieChartOptions != null)
            {
                // Pie charts need nothing beyond the common fields.
                return jsChartOptions;
            }

            var bubbleChartOptions = chartOptions as BubbleChartOptions;
            if (bubbleChartOptions != null)
            {
                return bubbleChartOptions.ToJSObject(jsChartOptions);
            }

            // Any other subtype returns null, even though the common fields were already written
            // to the passed object.
            return null;
        }

        public static JSObject ToJSObject(this CartesianChartOptions cartesianChartOptions, JSObject jsCartesianChartOptions)
        {
            if (cartesianChartOptions == null)
            {
                throw new ArgumentNullException("cartesianChartOptions");
            }

            dynamic jsObject = jsCartesianChartOptions;
            jsObject.trendLines = cartesianChartOptions.TrendLines.Select(tl => tl.ToJSObject()).ToArray();
            jsObject.secondaryAxes = cartesianChartOptions.SecondaryAxes.Select(s => s.ToJSObject()).ToArray();
            jsObject.chartTypes = cartesianChartOptions.ChartTypes.Select(t => t.ToJSObject()).ToArray();
            jsObject.secondaryValueAxisTitle = cartesianChartOptions.SecondaryValueAxisTitle;
            jsObject.showSecondaryValueAxisTitle = cartesianChartOptions.ShowSecondaryValueAxisTitle;
            jsObject.xAxisLabelRotation = (int)cartesianChartOptions.XAxisLabelRotation;
            jsObject.stacked = cartesianChartOptions.Stacked;

            var rangeSlicerOptions = cartesianChartOptions as RangeSlicerOptions;
            if (rangeSlicerOptions != null)
            {
                return rangeSlicerOptions.ToJSObject(jsCartesianChartOptions);
            }

            return jsCartesianChartOptions;
        }

        public static JSObject ToJSObject(this BubbleChartOptions bubbleChartOptions, JSObject jsBubbleChartOptions)
        {
            if (bubbleChartOptions == null)
            {
                throw new ArgumentNullException("bubbleChartOptions");
            }

            dynamic jsObject = jsBubbleChartOptions;
            jsObject.secondaryValueAxisTitle = bubbleChartOptions.SecondaryValueAxisTitle;
            jsObject.showSecondaryValueAxisTitle = bubbleChartOptions.ShowSecondaryValueAxisTitle;
            jsObject.enableBubbleColoring = bubbleChartOptions.EnableBubbleColoring;
            jsObject.xAxisLabelRotation = (int)bubbleChartOptions.XAxisLabelRotation;
            jsObject.yAxisLabelRotation = (int)bubbleChartOptions.YAxisLabelRotation;
            // Bubble charts carry one trendLine value, unlike the trendLines array written for
            // cartesian charts.
            jsObject.trendLine = bubbleChartOptions.TrendLine;

            return jsBubbleChartOptions;
        }
    }
}
