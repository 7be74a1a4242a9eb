using System;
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

        /// <summary>
        /// Holds unknown members read during data contract deserialization, so they survive a round
        /// trip.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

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
        /// Leaves Field unset, so the empty-field check of the other constructor does not apply to
        /// instances made this way.
        /// </summary>
        protected FilterPair()
        {
        }

        public override bool Equals(object obj)
        {
            // Exact runtime types must match, so two different subclasses with equal field and
            // value are not equal.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var o = (FilterPair<T>)obj;
            // Value.Equals throws when this Value is null for a reference type T.
            return Field == o.Field && Value.Equals(o.Value);
        }

        public override int GetHashCode()
        {
            // Throws if Field or Value is null, which the parameterless constructor allows.
            return 0 ^ Field.GetHashCode()
                     ^ Value.GetHashCode();
        }
    }
}
