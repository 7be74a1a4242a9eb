using System.Runtime.Serialization;
using GartaDex;
using Telrirex.Data.Shared;

namespace Telrirex.Data.Shared
{
    /// <summary>
    /// Provides a pair object that represents a special field ID and value to filter with.
    /// </summary>
    [DataContract]
    internal class SpecialFilterPair : FilterPair<string>
    {
        #region Properties

        /// <summary>
        /// Returns the type of the special filter.
        /// </summary>
        [DataMember]
        public SpecialFilterType Type { get; private set; }
        /// <summary>
        /// Returns a value indicating whether the value should have its sign reversed.
        /// </summary>
        [DataMember]
        public bool ReverseSign { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SpecialFilterPair"/> class by using the specified special field ID and value.
        /// </summary>
        /// <param name="field">The ID of the special field as a string.</param>
        /// <param name="value">The value of the special field as a string.</param>
        /// <param name="type">The type of the filter.</param>
        /// <param name="reverseSign">Indicates whether the value should have its sign reversed.</param>
        public SpecialFilterPair(string field, string value, SpecialFilterType type, bool reverseSign)
        {
            this.Type = type;
            this.ReverseSign = reverseSign;
            this.Field = field;
            this.Value = value;
        }

        #endregion

        #region Overrides of object

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>Returns a value indicating if the specified object is equal to the current object.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;

            var other = (SpecialFilterPair)obj;

            // Field and value comparison is left to the base pair.
            if (!base.Equals(other))
                return false;

            return this.Type.Equals(other.Type) && this.ReverseSign.Equals(other.ReverseSign);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="GetHashCode"/> is suitable for use in hashing algorithms and data structures like a hash table.
        /// </summary>
        /// <returns>Returns a hash code for the current object.</returns>
        public override int GetHashCode()
        {
            int hashCode = 0;
            hashCode ^= base.GetHashCode();
            hashCode ^= this.Type.GetHashCode();
            hashCode ^= this.ReverseSign.GetHashCode();
            return hashCode;
        }

        #endregion
    }
}
