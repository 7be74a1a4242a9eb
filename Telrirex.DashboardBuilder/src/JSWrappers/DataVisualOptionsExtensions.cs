/*
 * Converts dashboard visual option models into Awesomium JSObject instances for the JavaScript
 * side. The shared settings are set first on one JSObject: border, background, reverse signs and
 * number formats. That object is then handed to the ToJSObject overload for the concrete options
 * type, which extends it and returns it.
 */
using Awesomium.Core;
using Telrirex.Services.Shared.Models;
using System;
using System.Linq;

namespace Telrirex.DashboardBuilder.JSWrappers
{
    internal static class DataVisualOptionsExtensions
    {
        #region ToJSObject Methods

        public static JSObject ToJSObject(this DataVisualOptions dataVisualOptions)
        {
            if(dataVisualOptions == null)
            {
                throw new ArgumentNullException(nameof(dataVisualOptions));
            }

            var jsDataVisualOptions = new JSObject();
            dynamic dynJSDataVisualOptions = jsDataVisualOptions;

            dynJSDataVisualOptions.showBorder = dataVisualOptions.ShowBorder;
            dynJSDataVisualOptions.transparentBackground = dataVisualOptions.TransparentBackground;

            // Each list element is converted by its own ToJSObject and sent as an array; a null
            // collection makes Select throw ArgumentNullException.
            dynJSDataVisualOptions.reverseSigns = dataVisualOptions.ReverseSigns.Select(rs => rs.ToJSObject()).ToArray();
            dynJSDataVisualOptions.numberFormats = dataVisualOptions.NumberFormats.Select(n => n.ToJSObject()).ToArray();

            if(dataVisualOptions is ChartOptions)
            {
                return ((ChartOptions)dataVisualOptions).ToJSObject(jsDataVisualOptions);
            }
            else if (dataVisualOptions is SlicerOptions)
            {
                return ((SlicerOptions)dataVisualOptions).ToJSObject(jsDataVisualOptions);
            }
            else if (dataVisualOptions is Services.Shared.Models.DataGridOptions)
            {
                return ((Services.Shared.Models.DataGridOptions)dataVisualOptions).ToJSObject(jsDataVisualOptions);
            }
            else if (dataVisualOptions is PerformanceTileOptions)
            {
                return ((PerformanceTileOptions)dataVisualOptions).ToJSObject(jsDataVisualOptions);
            }

            // An options type matching none of the four checks returns null, and the shared
            // properties already set are discarded.
            return null;
        }

        #endregion ToJSObject Methods
    }
}
