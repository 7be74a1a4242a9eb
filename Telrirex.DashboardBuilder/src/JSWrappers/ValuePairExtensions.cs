/*
 * Builds a new JSObject that pairs a ValuePair's display value with its value, named displayValue
 * and value for script code.
 */
using System;
using Awesomium.Core;

using JSObject = Awesomium.Core.JSObject;
using ValuePair = Telrirex.Services.Shared.ValuePair;

namespace Telrirex.DashboardBuilder.JSWrappers
{
    static class ValuePairExtensions
    {
        public static JSObject ToJSObject(this ValuePair valuePair)
        {
            if (valuePair == null) { throw new ArgumentNullException("valuePair"); }
            dynamic jsValuePair = new JSObject();
            // The cast to object means the dynamic assignment is bound using object as the
            // compile-time type, not DisplayValue's declared type.
            jsValuePair.displayValue = (object)valuePair.DisplayValue;
            jsValuePair.value = valuePair.Value;
            return jsValuePair;
        }
    }
}
