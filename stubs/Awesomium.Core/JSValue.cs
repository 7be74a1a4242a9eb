// Stand-in for Awesomium.Core.JSValue (Awesomium browser renderer, not served here): a plain value
// holder with the conversions the callers use. No script engine stands behind it.
using System.Linq;

namespace Awesomium.Core
{
    public struct JSValue
    {
        private readonly object myValue;
        private readonly bool myIsDefined;

        public JSValue(object value)
        {
            myValue = value is JSValue v ? v.myValue : value;
            myIsDefined = true;
        }

        public JSValue(JSValue[] values) : this((object)values) { }

        public static JSValue Undefined => default(JSValue);

        public bool IsObject => myValue is JSObject;

        public bool IsArray => myValue is JSValue[];

        /// <summary>The value as a plain .NET object: JSObject, JSValue[], string, bool, number or null.</summary>
        public object Value => myValue;

        public override string ToString() => myValue?.ToString() ?? (myIsDefined ? "null" : "undefined");

        public static implicit operator JSValue(string value) => new JSValue((object)value);
        public static implicit operator JSValue(bool value) => new JSValue((object)value);
        public static implicit operator JSValue(int value) => new JSValue((object)value);
        public static implicit operator JSValue(double value) => new JSValue((object)value);
        public static implicit operator JSValue(JSObject value) => new JSValue((object)value);
        public static implicit operator JSValue(JSValue[] value) => new JSValue((object)value);

        public static explicit operator string(JSValue value) => value.myValue as string;
        public static explicit operator JSObject(JSValue value) => value.myValue as JSObject;
        public static explicit operator JSValue[](JSValue value) => value.myValue as JSValue[];
        public static explicit operator bool(JSValue value) => value.myValue is bool b && b;
        public static explicit operator int(JSValue value) => value.myValue == null ? 0 : System.Convert.ToInt32(value.myValue);
        public static explicit operator double(JSValue value) => value.myValue == null ? 0 : System.Convert.ToDouble(value.myValue);

        /// <summary>Wraps what a dynamic caller assigns: arrays of objects become arrays of values.</summary>
        internal static JSValue From(object value)
        {
            if (value is JSValue v) return v;
            if (value is System.Array array && !(value is JSValue[]))
            {
                return new JSValue(array.Cast<object>().Select(From).ToArray());
            }
            if (value is System.Enum) return new JSValue((object)System.Convert.ToInt32(value));
            return new JSValue(value);
        }
    }
}
