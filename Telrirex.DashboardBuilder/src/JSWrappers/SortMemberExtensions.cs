/*
 * Builds a new JSObject for one sort member, holding its member and its sort direction.
 */
using System;
using Awesomium.Core;

using JSObject = Awesomium.Core.JSObject;
using SortMember = Telrirex.Services.Shared.Models.SortMember;

namespace Telrirex.DashboardBuilder.JSWrappers
{
    static class SortMemberExtensions
    {
        public static JSObject ToJSObject(this SortMember sortMember)
        {
            if (sortMember == null) { throw new ArgumentNullException("sortMember"); }
            dynamic jsSortMember = new JSObject();
            jsSortMember.member = sortMember.Member;
            // The direction enum is sent as its integer value, so script code compares numbers.
            jsSortMember.sortDirection = (int)sortMember.SortDirection;
            return jsSortMember;
        }
    }
}
