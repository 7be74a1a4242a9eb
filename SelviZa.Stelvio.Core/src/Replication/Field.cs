using System;
using System.Collections.Generic;

namespace SelviZa.Stelvio.Core.Replication
{
    /// <summary>
    /// One column of a table schema: its name, replication data type and nullability.
    /// </summary>
    public class Field
    {
        public Field(string fieldName, DataType dataType)
        {
            if (string.IsNullOrWhiteSpace(fieldName))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(fieldName));
            }

            FieldName = fieldName;
            DataType = dataType;
        }

        public IDictionary<string, object> AdditionalProperties { get; set; } = new Dictionary<string, object>();
        public DataType DataType { get; set; }
        public string FieldName { get; }
        public bool Nullable { get; set; }
    }

    /// <summary>
    /// Replication data types that a target maps to its own type names.
    /// </summary>
    public enum DataType
    {
        String,
        Boolean,
        Byte,
        Int16,
        Int32,
        Int64,
        Decimal,
        Double,
        DateTime,
        Guid,
        Binary
    }
}
