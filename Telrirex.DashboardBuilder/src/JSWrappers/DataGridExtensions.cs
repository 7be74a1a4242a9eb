namespace Telrirex.DashboardBuilder.JSWrappers
{
    using System;
    using System.Linq;
    using Awesomium.Core;

    /// <summary>   A data grid extensions. </summary>
    internal static class DataGridExtensions
    {
        /// <summary>   A Jet.Services.Shared.Models.DataGrid extension method that converts a datagrid to a JSObject. </summary>
        /// <exception cref="ArgumentNullException">   Thrown when one or more required arguments are null. </exception>
        /// <param name="datagrid">   The datagrid to act on. </param>
        /// <param name="jsVisual">   The script object to fill. </param>
        /// <returns>   datagrid as a JSObject. </returns>
        public static JSObject ToJSObject(this Services.Shared.Models.DataGrid datagrid, JSObject jsVisual)
        {
            // Both arguments are required because the grid's fields are added onto an existing
            // script object rather than a new one.
            if (datagrid == null)
            {
                throw new ArgumentNullException("datagrid");
            }
            else if (jsVisual == null)
            {
                throw new ArgumentNullException("jsVisual");
            }

            dynamic dynamicVisual = jsVisual;
            // Members and groups are copied into arrays of plain objects, while sort members each
            // get their own script object.
            dynamicVisual.members = datagrid.Members.ToArray<object>();
            dynamicVisual.groups = datagrid.Groups.ToArray<object>();
            // An empty sort member list still produces an empty array, so the script never sees
            // this property missing.
            dynamicVisual.memberSortMembers = datagrid.MemberSortMembers.Select(s => s.ToJSObject()).ToArray();

            // The same object that was passed in comes back, now carrying the grid fields next to
            // the shared visual fields.
            return jsVisual;
        }
    }
}
