using System;
using System.Linq;
using Awesomium.Core;
using Telrirex.Services.Shared.Models;

namespace Telrirex.DashboardBuilder.JSWrappers {
  internal static class PerformanceTileOptionsExtensions {
    /// <summary>
    /// Writes display options onto the given browser object and returns it. Only the options are
    /// null-checked, so a null target fails at the first assignment.
    /// </summary>
    public static JSObject ToJSObject(this PerformanceTileOptions performanceTileOptions, JSObject jsPerformanceTileOptions) {
      if (performanceTileOptions == null) {
        throw new ArgumentNullException("performanceTileOptions");
      }
      dynamic o = jsPerformanceTileOptions;
      o.showMeasure = performanceTileOptions.ShowMeasure;
      o.showTargetDescription = performanceTileOptions.ShowTargetDescription;
      o.showTargetValue = performanceTileOptions.ShowTargetValue;
      o.titleFontSize = performanceTileOptions.TitleFontSize;
      o.measureFontSize = performanceTileOptions.MeasureFontSize;
      o.targetDescriptionFontSize = performanceTileOptions.TargetDescriptionFontSize;
      o.targetValueFontSize = performanceTileOptions.TargetValueFontSize;
      // Ranges are copied in list order into a new array.
      o.indicatorRanges = performanceTileOptions.IndicatorRanges.Select(i => i.ToJSObject()).ToArray();
      // Enums are sent as their integer values, since the browser side receives numbers rather
      // than names.
      o.targetValueDisplayType = (int)performanceTileOptions.TargetValueDisplayType;
      o.thresholdType = (int)performanceTileOptions.ThresholdType;
      return jsPerformanceTileOptions;
    }
  }
}
