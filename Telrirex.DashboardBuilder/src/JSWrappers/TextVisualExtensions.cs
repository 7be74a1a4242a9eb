/*
 * Writes a TextVisual's Body onto a JSObject the caller passes in, as its body property, and
 * returns that same object with its other properties left unchanged.
 */
using System;
using Awesomium.Core;

using JSObject = Awesomium.Core.JSObject;
using TextVisual = Telrirex.Services.Shared.Models.TextVisual;

namespace Telrirex.DashboardBuilder.JSWrappers
{
    static class TextVisualExtensions
    {
        public static JSObject ToJSObject(this TextVisual visual, JSObject jsVisual)
        {
            if (visual == null) { throw new ArgumentNullException("visual"); }
            dynamic jsBody = jsVisual;
            jsBody.body = visual.Body;
            return jsVisual;
        }
    }
}
