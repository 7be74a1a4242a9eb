/*
 * Converts dashboard model objects (charts, cube dimension filters, level filters and measure
 * filters) into Awesomium JSObject instances for the page's JavaScript. Charts fill a JSObject
 * supplied by the caller, while filters build new ones. A dimension filter converts each of its
 * level filters, and each level filter converts its children recursively, so a filter tree becomes
 * a nested JS object tree.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Awesomium.Core;
using Telrirex.Services.Shared.Models;
using Microsoft.CSharp.RuntimeBinder;

namespace Telrirex.DashboardBuilder.JSWrappers {
    internal static class ChartBaseExtensions {
        public static JSObject ToJSObject(this ChartBase visual, JSObject jsVisual) {

            if (visual == null) {
                throw new ArgumentNullException("visual");
            }
            // Assigning through dynamic sets properties by name on jsVisual itself, so the shared
            // fields below are already present when a subtype conversion receives the same object.
            dynamic jsObj = jsVisual;
            jsObj.chartType = (int) visual.ChartType;
            jsObj.categoryAxis = visual.CategoryAxisMembers.ToArray();
            jsObj.valueAxis = visual.ValueAxisMembers.ToArray();
            jsObj.hierarchyLevelMember = visual.HierarchyLevelMember;
            jsObj.hierarchyDisplayLevels = visual.HierarchyDisplayLevels.ToArray();

            // The range slicer check runs before the chart type check, so a range slicer takes
            // that path whatever its chart type.
            if(visual.VisualType == VisualType.RangeSlicer) {
                return ((RangeSlicer)visual).ToJSObject(jsVisual);
            }

            if(visual.ChartType == ChartType.BubbleChart||visual.ChartType==ChartType.BubbleFinancial) {
                return ((BubbleChart)visual).ToJSObject(jsVisual);
            }

            return jsVisual;
        }
    }

    internal static class CubeDimensionFilterExtensions {
        public static JSObject ToJSObject(this CubeDimensionFilter filter) {
            if (filter == null) {
                throw new ArgumentNullException("filter");
            }

            dynamic jsObj = new JSObject();
            jsObj.dimension = filter.Dimension;
            jsObj.levels = filter.Levels.ToArray();
            
            // Extension methods bind on the static type, so the cast is what routes relative date
            // filters to their own conversion instead of the level-filter one.
            jsObj.levelFilters=filter.LevelFilters.Select(lf =>lf is RelativeDateFilter?((RelativeDateFilter)lf).ToJSObject(): lf.ToJSObject()).ToArray();

            return jsObj;
        }
    }
    internal static class CubeLevelFilterExtensions {
        public static JSObject ToJSObject(this CubeLevelFilter filter) {
            if (filter == null) {
                throw new ArgumentNullException("filter");
            }

            dynamic jsObj = new JSObject();
            jsObj.value = filter.Value;
            // Recursion through the children makes the output as deep as the filter tree.
            jsObj.children=filter.Children.Select(c=>c is RelativeDateFilter?((RelativeDateFilter)c).ToJSObject():c.ToJSObject()).ToArray();
            
            return jsObj;
        }
    }
    internal static class CubeMeasureFilterExtensions {

        public static JSObject ToJSObject(this CubeMeasureFilter filter) {
            if (filter == null) {
                throw new ArgumentNullException("filter");
            }

            dynamic jsObj = new JSObject();
            jsObj.measure = filter.Measure;
            jsObj.comparer1 = filter.Comparer1;
            jsObj.comparer2 = filter.Comparer2;
            jsObj.value1 = filter.Value1;
            jsObj.value2 = filter.Value2;
            // The @ prefix is needed because operator is a C# keyword; the JS property is named
            // operator.
            jsObj.@operator = filter.Operator;
            return jsObj;
        }
    }


}
