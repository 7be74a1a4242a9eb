/*
 * Abstract data-contract base that pairs a field name with a typed value, serialized as "field"
 * and "value", and keeps unknown members in ExtensionData for round-tripping; equality depends on
 * runtime type, field and value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GartaDex
{
    [DataContract]
    public abstract class FilterPair<T> : IExtensibleDataObject
    {
        [DataMember(Name = "field")]
        public string Field { get; set; }

        [DataMember(Name = "value")]
        public T Value { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Rejects a null or empty field, though a whitespace-only field passes.
        /// </summary>
        protected FilterPair(string field, T value)
        {
            if (string.IsNullOrEmpty(field))
            {
                throw new EmptyFilterFieldException();
            }

            Field = field;
            Value = value;
        }

        /// <summary>
        /// Leaves Field and Value at their defaults and skips the field check.
        /// </summary>
        protected FilterPair()
        {
        }

        public override bool Equals(object obj)
        {
            // Because the types must match exactly, two different subclasses with the same field
            // and value are never equal.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var o = (FilterPair<T>)obj;
            // Values are compared with the default equality comparer, which accepts null.
            return Field == o.Field && EqualityComparer<T>.Default.Equals(Value, o.Value);
        }

        public override int GetHashCode()
        {
            // A null Field or Value, which the parameterless constructor allows, hashes as zero.
            return 0 ^ (Field == null ? 0 : Field.GetHashCode())
                     ^ EqualityComparer<T>.Default.GetHashCode(Value);
        }
    }
}
