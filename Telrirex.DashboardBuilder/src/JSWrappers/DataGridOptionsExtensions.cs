namespace Telrirex.DashboardBuilder.JSWrappers
{
    using System;
    using Awesomium.Core;

    /// <summary>   A data grid options extensions. </summary>
    internal static class DataGridOptionsExtensions
    {
        /// <summary>   A Jet.Services.Shared.Models.DataGridOptions extension method that converts a dataGridOptions to a JSObject. </summary>
        /// <exception cref="ArgumentNullException">   Thrown when one or more required arguments are null. </exception>
        /// <param name="dataGridOptions">  The dataGridOptions to act on. </param>
        /// <returns>   dataGridOptions as a JSObject. </returns>
        public static JSObject ToJSObject(this Services.Shared.Models.DataGridOptions dataGridOptions,
            JSObject jsDataGridOptions)
        {
            // Only the options argument is checked; the script object is never read or changed
            // here.
            if (dataGridOptions == null)
            {
                throw new ArgumentNullException("dataGridOptions");
            }
            
            // No option values are copied, so the caller gets back exactly the object it passed
            // in.
            return jsDataGridOptions;
        }
    }
}
