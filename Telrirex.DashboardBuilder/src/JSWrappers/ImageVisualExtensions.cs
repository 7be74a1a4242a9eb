/*
 * Writes an ImageVisual's image bytes string under imageByteString on the caller-supplied JSObject
 * and returns that same object.
 */
using Awesomium.Core;
using Telrirex.Services.Shared.Models;

namespace Telrirex.DashboardBuilder.JSWrappers
{
    internal static class ImageVisualExtensions
    {
        #region ToJSObject Methods

        public static JSObject ToJSObject(this ImageVisual visual, JSObject jsVisual)
        {
            dynamic dynJSVisual = jsVisual;

            dynJSVisual.imageByteString = visual.ImageByteString;

            return jsVisual;
        }

        #endregion ToJSObject Methods
    }
}
