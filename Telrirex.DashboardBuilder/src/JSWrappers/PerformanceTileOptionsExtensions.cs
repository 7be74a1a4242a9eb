/*
 * Writes a performance tile's display options (visibility flags, font sizes, indicator ranges and
 * two enum settings) onto a caller-supplied JavaScript object and returns that object, so the
 * script side reads them under camel-case names.
 */
using System;
using System.Linq;
using Awesomium.Core;
using Telrirex.Services.Shared.Models;

namespace Telrirex.DashboardBuilder.JSWrappers {
  internal static class PerformanceTileOptionsExtensions {
    public static JSObject ToJSObject(this PerformanceTileOptions performanceTileOptions, JSObject jsPerformanceTileOptions) {
      if (performanceTileOptions == null) {
        throw new ArgumentNullException("performanceTileOptions");
      }
      // Dynamic binding sets each property by name at runtime, so a misspelled name would not fail
      // at compile time.
      dynamic dynamicOptions = jsPerformanceTileOptions;
      dynamicOptions.showMeasure = performanceTileOptions.ShowMeasure;
      dynamicOptions.showTargetDescription = performanceTileOptions.ShowTargetDescription;
      dynamicOptions.showTargetValue = performanceTileOptions.ShowTargetValue;
      dynamicOptions.titleFontSize = performanceTileOptions.TitleFontSize;
      dynamicOptions.measureFontSize = performanceTileOptions.MeasureFontSize;
      dynamicOptions.targetDescriptionFontSize = performanceTileOptions.TargetDescriptionFontSize;
      dynamicOptions.targetValueFontSize = performanceTileOptions.TargetValueFontSize;
      dynamicOptions.indicatorRanges = performanceTileOptions.IndicatorRanges.Select(i => i.ToJSObject()).ToArray();
      // Enums go across as their integer values, so the script must use the same numbering.
      dynamicOptions.targetValueDisplayType = (int)performanceTileOptions.TargetValueDisplayType;
      dynamicOptions.thresholdType = (int)performanceTileOptions.ThresholdType;
      return jsPerformanceTileOptions;
    }
  }
}
