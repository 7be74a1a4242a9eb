/*
 * Copies a performance tile's measure, target and description fields onto an existing JavaScript
 * visual and returns that same object, leaving its other fields as they were.
 */
using System;
using System.Linq;
using Awesomium.Core;
using Telrirex.Services.Shared.Models;

namespace Telrirex.DashboardBuilder.JSWrappers {
  internal static class PerformanceTileExtensions {
    public static JSObject ToJSObject(this PerformanceTile performanceTile, JSObject jsVisual) {
      if (performanceTile == null) {
        throw new ArgumentNullException("performanceTile");
      }
      if (jsVisual == null) {
        throw new ArgumentNullException("jsVisual");
      }
      dynamic dynamicVisual = jsVisual;
      dynamicVisual.measure = performanceTile.Measure;
      dynamicVisual.targetMeasure = performanceTile.TargetMeasure;
      dynamicVisual.targetValue = performanceTile.TargetValue;
      // Filters become a JS array through each filter's own ToJSObject; a null filter list makes
      // Select throw.
      dynamicVisual.targetDimensionFilters = performanceTile.TargetDimensionFilters.Select(f => f.ToJSObject()).ToArray();
      dynamicVisual.targetDescription = performanceTile.TargetDescription;
      return jsVisual;
    }
  }
}
