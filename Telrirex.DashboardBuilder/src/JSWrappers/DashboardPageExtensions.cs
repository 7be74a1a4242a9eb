/*
 * Copies a dashboard page's id, name and order id onto a new Awesomium JSObject for use on the
 * script side.
 */
using System;
using Awesomium.Core;
using Telrirex.Services.Shared.Models;

namespace Telrirex.DashboardBuilder.JSWrappers
{
    internal static class DashboardPageExtensions
    {
        public static JSObject ToJSObject(this DashboardPage page)
        {
            if (page == null)
            {
                throw new ArgumentNullException("page");
            }

            var result = new JSObject();
            // Setting members through this dynamic alias adds them to the JSObject by name, and
            // the id is converted to text.
            dynamic jsObject = result;
            jsObject.id = page.Id.ToString();
            jsObject.name = page.Name;
            jsObject.orderId = page.OrderId;

            return result;
        }
    }
}
