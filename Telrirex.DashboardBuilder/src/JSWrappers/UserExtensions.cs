/*
 * Builds a new JSObject for a User that holds only two properties, id and name; name carries
 * FullName, not a separate name field.
 */
using System;
using Awesomium.Core;

using JSObject = Awesomium.Core.JSObject;
using User = Telrirex.Services.Shared.Models.User;

namespace Telrirex.DashboardBuilder.JSWrappers
{
    static class UserExtensions
    {
        public static JSObject ToJSObject(this User user)
        {
            if (user == null) { throw new ArgumentNullException("user"); }
            dynamic jsUser = new JSObject();
            jsUser.id = (int)user.Id;
            jsUser.name = user.FullName;
            return jsUser;
        }
    }
}
