namespace Telrirex.DashboardBuilder.JSWrappers
{
    using System;
    using Awesomium.Core;

    /// <summary>   A dashboard viewer extensions. </summary>
    internal static class DashboardViewerExtensions
    {
        /// <summary>   A Jet.Services.Shared.Models.DashboardViewer extension method that converts a viewer to a JSObject. </summary>
        /// <exception cref="ArgumentNullException">   Thrown when one or more required arguments are null. </exception>
        /// <param name="viewer">   The viewer to act on. </param>
        /// <returns>   viewer as a JSObject. </returns>
        public static JSObject ToJSObject(this Services.Shared.Models.DashboardViewer viewer)
        {
            // Null is rejected up front so a missing viewer fails here with its parameter name,
            // not later inside the dynamic binder.
            if (viewer == null)
            {
                throw new ArgumentNullException("viewer");
            }

            dynamic result = new JSObject();
            // Id is read through Value, so a viewer whose Id has no value throws here instead of
            // sending an empty id to the script.
            result.id = viewer.Id.Value;
            result.name = viewer.Name;
            // The enum goes across as its integer value, so the script side compares numbers, not
            // names.
            result.type = (int)viewer.Type;
            result.hasPermission = viewer.HasPermission;
            result.canViewDashboard = viewer.CanViewDashboard;

            return result;
        }
    }
}
