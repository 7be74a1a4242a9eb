/*
 * Pairs a value with its data type name and format, all set once in the constructor and read-only
 * afterwards.
 */
using System;

namespace SelviZa.Stelvio.Reporting.Abstractions
{
    public class ValueDescriptor<T>
    {
        public ValueDescriptor(string dataType, string format, T value)
        {
            // A null, empty or whitespace-only type name throws; format and value are not checked
            // and may be null.
            if (string.IsNullOrWhiteSpace(dataType))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(dataType));
            }

            DataType = dataType;
            Format = format;
            Value = value;
        }

        public string DataType { get; }

        public string Format { get; }

        public T Value { get; }
    }
}
