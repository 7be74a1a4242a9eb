/*
 * Maps enum values to and from strings when the descriptor's data type name resolves to an enum
 * type through the injected converter; other types are declined with a false return.
 */
using System;
using SelviZa.Stelvio.Reporting.Grpc.Common.Converters;

namespace SelviZa.Stelvio.Reporting.Grpc.Common.Mappers
{
    public class EnumObjectMapper : Abstractions.IObjectMapper
    {
        private readonly ITypeAndStringConverter _typeToStringMapper;

        public EnumObjectMapper(ITypeAndStringConverter typeAndStringConverter)
        {
            _typeToStringMapper = typeAndStringConverter ?? throw new ArgumentNullException(nameof(typeAndStringConverter));
        }

        public bool ToObject(Abstractions.ValueDescriptor<string> valueDescriptor, out object result)
        {
            var type = _typeToStringMapper.Convert(valueDescriptor.DataType, null);
            if (type != null && type.IsEnum)
            {
                // Enum.Parse accepts a member name or its numeric text, case-sensitively, and
                // throws on text that matches neither, so bad input surfaces as an exception
                // rather than a false return.
                result = Enum.Parse(type, valueDescriptor.Value);
                return true;
            }

            result = null;
            return false;
        }

        public bool ToString(Abstractions.ValueDescriptor<object> valueDescriptor, out string result)
        {
            var type = _typeToStringMapper.Convert(valueDescriptor.DataType, null);
            if (type != null && type.IsEnum)
            {
                // For a defined member this yields its name, which ToObject can parse back.
                result = valueDescriptor.Value.ToString();
                return true;
            }

            result = null;
            return false;
        }
    }
}
