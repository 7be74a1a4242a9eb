/*
 * Converts a dashboard visual into a script object for the page. The fields every visual shares
 * are copied first, with ids as strings and the type as its integer value. The partly filled
 * object is then passed to the overload for the visual's concrete kind, and that overload's result
 * is returned.
 */
using System;
using Awesomium.Core;
using Telrirex.Services.Shared.Models;

namespace Telrirex.DashboardBuilder.JSWrappers
{
    internal static class VisualBaseExtensions
    {
        public static JSObject ToJSObject(this VisualBase visual)
        {
            if(visual == null)
            {
                throw new ArgumentNullException(nameof(visual));
            }
            var jsObj = new JSObject();
            dynamic dynObj = jsObj;
            dynObj.title = visual.Title;
            dynObj.titleVisible = visual.TitleVisible;
            dynObj.id = visual.Id.ToString();
            dynObj.visualType = (int)visual.VisualType;
            dynObj.top = visual.Top;
            dynObj.left = visual.Left;
            dynObj.height = visual.Height;
            dynObj.width = visual.Width;
            dynObj.zIndex = visual.ZIndex;
            dynObj.pageId = visual.PageId.ToString();

            // Each cast relies on VisualType matching the runtime class; a mismatch throws
            // InvalidCastException. Any type not listed yields null, so callers must handle a null
            // result.
            switch(visual.VisualType)
            {
                case VisualType.Chart:
                case VisualType.Slicer:
                case VisualType.DataGrid:
                case VisualType.RangeSlicer:
                case VisualType.PerformanceTile:
                    return ((DataVisualBase)visual).ToJSObject(jsObj);
                case VisualType.Image:
                    return ((ImageVisual)visual).ToJSObject(jsObj);
                case VisualType.Text:
                    return ((TextVisual)visual).ToJSObject(jsObj);
                default:
                    break;
            }
            return null;
        }
    }
}
