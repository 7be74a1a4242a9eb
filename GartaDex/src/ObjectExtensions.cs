/*
 * Extension helpers that classify a boxed value as numeric, turn it into a display string, or
 * coerce it to a boolean. Each one tests the runtime type in a fixed order.
 */
using System;


namespace GartaDex
{
    /// <summary>
    /// Extensions for objects.
    /// </summary>
    internal static class ObjectExtensions
    {
        public static bool IsNumeric(this object item)
        {
            // These are exact boxed-type checks, so a numeric string such as "5", a char, or a
            // null value all return false.
            return item is double
                || item is decimal
                || item is float
                || item is byte
                || item is sbyte
                || item is short
                || item is ushort
                || item is int
                || item is uint
                || item is long
                || item is ulong;
        }

        public static string ExtractString(this object item)
        {
            // DateTime is tested before the ValueType branch so that dates are formatted by
            // DateUtility rather than by Convert.ToString.
            if (item is DateTime dateTime)
                return DateUtility.DateTimeToString(dateTime, null);
            else if (item is string itemString)
                return itemString;
            else if (item is ValueType)
                return Convert.ToString(item);
            
            // Null and any reference type other than string give an empty string, never null.
            return string.Empty;
        }

        public static bool ConvertToBoolean(this object value)
        {
            if (value is bool boolean)
                return boolean;
            
            if (value is long l)
                return (l != 0);
            
            if (value is int i)
                return (i != 0);
            
            if (value is short i16)
                return (i16 != 0);
            
            if (value is byte u8)
                return (u8 != 0);
            
            // Only the exact string "1" is true; "true", "yes" or " 1" give false.
            if (value is string s)
                return (s == "1");
            
            // fallback
            try
            {
                // Handles other types such as double or decimal by rounding to Int64: 0.4 becomes
                // 0 (false) and 0.6 becomes 1 (true); null converts to 0 (false).
                return (
                    Convert.ToInt64(value) != 0
                );
            }
            catch
            {
                // Values Convert cannot handle, or that overflow Int64 such as a ulong above
                // long.MaxValue, return false instead of throwing.
                return false;
            }
        }
    }
}
