/*
 * Converts between strings and boxed values of a fixed set of primitive types, chosen by the
 * descriptor's data type name with any assembly details after the first comma dropped. ToObject
 * parses text using number styles chosen per type and maps a null string to DBNull.Value. ToString
 * formats the boxed value with the descriptor's format. Both methods return false only for an
 * unlisted type; bad text or a mismatched value throws instead.
 */
using System;
using System.Globalization;

namespace SelviZa.Stelvio.Reporting.Grpc.Common.Mappers
{
    public class PrimitiveObjectMapper : Abstractions.IObjectMapper
    {
        public bool ToObject(Abstractions.ValueDescriptor<string> valueDescriptor, out object result)
        {
            if (valueDescriptor == null)
            {
                throw new ArgumentNullException(nameof(valueDescriptor));
            }

            // Starts true so every listed case counts as handled; only the default branch clears
            // it.
            var mapped = true;
            result = null;

            switch (valueDescriptor.DataType.Split(',')[0])
            {
                case "System.String":
                    result = GetObjectValue(valueDescriptor.Value, x => x);
                    break;
                case "System.Decimal":
                    // The decimal through Int64 styles omit whitespace and group separators, so "
                    // 5" and "1,000" throw; decimal also rejects exponents, so "-12.50" parses but
                    // "1e3" throws.
                    result = GetObjectValue(valueDescriptor.Value, value => decimal.Parse(value, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture));
                    break;
                case "System.Double":
                    // Exponents are allowed here, so "1.5e3" gives 1500.
                    result = GetObjectValue(valueDescriptor.Value, value => double.Parse(value, NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture));
                    break;
                case "System.Int16":
                    result = GetObjectValue(valueDescriptor.Value, value => short.Parse(value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture));
                    break;
                case "System.Int32":
                    // With AllowExponent, "1e3" gives 1000.
                    result = GetObjectValue(valueDescriptor.Value, value => int.Parse(value, NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture));
                    break;
                case "System.Int64":
                    // This style also admits a decimal point, so "5.0" parses as 5.
                    result = GetObjectValue(valueDescriptor.Value, value => long.Parse(value, NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture));
                    break;
                case "System.DateTime":
                    // ParseExact demands text that matches Format exactly; with the
                    // DefaultTypeNameFormatProvider pattern, the text needs a four-digit year, a
                    // space and a 24-hour time with seconds.
                    result = GetObjectValue(valueDescriptor.Value, value => DateTime.ParseExact(value, valueDescriptor.Format, CultureInfo.InvariantCulture));
                    break;
                case "System.Boolean":
                    // These three cases read valueDescriptor.Value directly, which is the same
                    // non-null string that GetObjectValue passes in.
                    result = GetObjectValue(valueDescriptor.Value, value => bool.Parse(valueDescriptor.Value));
                    break;
                case "System.Guid":
                    result = GetObjectValue(valueDescriptor.Value, value => Guid.Parse(valueDescriptor.Value));
                    break;
                case "System.Byte":
                    result = GetObjectValue(valueDescriptor.Value, value => byte.Parse(valueDescriptor.Value));
                    break;
                default:
                    mapped = false;
                    break;
            }

            return mapped;
        }

        public bool ToString(Abstractions.ValueDescriptor<object> valueDescriptor, out string result)
        {
            if (valueDescriptor == null)
            {
                throw new ArgumentNullException(nameof(valueDescriptor));
            }

            var mapped = true;
            result = null;
            // A DBNull value skips the switch and returns true with a null result whatever the
            // data type, so when placed first in a ComposedObjectMapper this mapper claims every
            // DBNull.
            if (valueDescriptor.Value != DBNull.Value)
            {
                switch (valueDescriptor.DataType.Split(',')[0])
                {
                    case "System.String":
                        result = valueDescriptor.Value.ToString();
                        break;
                    case "System.Decimal":
                        // Each cast unboxes, so Value must be boxed as exactly the named type; for
                        // example, a boxed int under System.Int64 throws InvalidCastException.
                        result = ((decimal)valueDescriptor.Value).ToString(valueDescriptor.Format, CultureInfo.InvariantCulture);
                        break;
                    case "System.Double":
                        result = ((double)valueDescriptor.Value).ToString(valueDescriptor.Format, CultureInfo.InvariantCulture);
                        break;
                    case "System.Int16":
                        // Without a provider, the integer, Guid and byte cases format with the
                        // current culture; a null Format gives each type's default form, so 42
                        // becomes "42".
                        result = ((short)valueDescriptor.Value).ToString(valueDescriptor.Format);
                        break;
                    case "System.Int32":
                        result = ((int)valueDescriptor.Value).ToString(valueDescriptor.Format);
                        break;
                    case "System.Int64":
                        result = ((long)valueDescriptor.Value).ToString(valueDescriptor.Format);
                        break;
                    case "System.DateTime":
                        result = ((DateTime)valueDescriptor.Value).ToString(valueDescriptor.Format, CultureInfo.InvariantCulture);
                        break;
                    case "System.Boolean":
                        // Gives "True" or "False", which bool.Parse in ToObject reads back.
                        result = ((bool)valueDescriptor.Value).ToString(CultureInfo.InvariantCulture);
                        break;
                    case "System.Guid":
                        result = ((Guid)valueDescriptor.Value).ToString(valueDescriptor.Format);
                        break;
                    case "System.Byte":
                        result = ((byte)valueDescriptor.Value).ToString(valueDescriptor.Format);
                        break;
                    default:
                        mapped = false;
                        break;
                }
            }

            return mapped;
        }

        /// <summary>
        /// Keeps null distinct from parsed values: null text becomes DBNull.Value without calling
        /// convert, matching the DBNull check in ToString.
        /// </summary>
        private static object GetObjectValue(string value, Func<string, object> convert)
        {
            return value == null
                ? DBNull.Value
                : convert.Invoke(value);
        }
    }
}
