/*
 * Turns a MemberOption of any value type into a JSObject with name, role and value properties,
 * sending enum values as numbers rather than enum objects.
 */
using Awesomium.Core;
using Telrirex.Services.Shared.Models;
using System;

namespace Telrirex.DashboardBuilder.JSWrappers
{
    internal static class MemberOptionExtensions
    {
        #region ToJSObject Methods

        public static JSObject ToJSObject<T>(this MemberOption<T> memberOption)
        {
            if (memberOption == null)
            {
                throw new ArgumentNullException(nameof(memberOption));
            }

            var jsMemberOption = new JSObject();
            dynamic dynJSMemberOption = jsMemberOption;

            dynJSMemberOption.name = memberOption.Name;
            dynJSMemberOption.role = memberOption.Role;
            // For an int-backed enum, GetHashCode yields the underlying value, so a member defined
            // as 3 is sent as 3; a null Value fails this check and is passed through.
            if (memberOption.Value is Enum)
            {
                dynJSMemberOption.value = memberOption.Value.GetHashCode();
            }
            else
            {
                dynJSMemberOption.value = memberOption.Value;
            }

            return jsMemberOption;
        }

        #endregion ToJSObject Methods
    }
}
