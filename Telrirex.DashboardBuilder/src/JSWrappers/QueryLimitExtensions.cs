/*
 * Converts a query limit into a JavaScript object by starting from the sort-member object built
 * for the same limit, then adding the limit count, its type as an integer and the other-category
 * flag.
 */
using System;
using Awesomium.Core;
using Telrirex.Services.Shared.Models;

namespace Telrirex.DashboardBuilder.JSWrappers {
  internal static class QueryLimitExtensions {
    public static JSObject ToJSObject(this QueryLimit queryLimit) {
      if (queryLimit == null) {
        throw new ArgumentNullException("queryLimit");
      }
      dynamic dynamicLimit = SortMemberExtensions.ToJSObject(queryLimit);
      dynamicLimit.limit = queryLimit.Limit;
      dynamicLimit.limitType = (int)queryLimit.LimitType;
      dynamicLimit.showOtherCategory = queryLimit.ShowOtherCategory;
      return dynamicLimit;
    }
  }
}
