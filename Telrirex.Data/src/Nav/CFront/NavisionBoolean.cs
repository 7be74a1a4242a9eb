using System;
using System.Globalization;
using Telrirex.Data;
using Telrirex.Data.Properties;

namespace Telrirex.Data.Nav.CFront
{
    /// <summary>
    /// Represents a native boolean value.
    /// </summary>
    internal readonly struct NavisionBoolean
    {
        /// <summary>
        /// Gets a value indicating whether the current instance is <c>true</c>.
        /// </summary>
        public bool IsTrue { get; }

        /// <summary>
        /// Gets a value indicating whether the current instance is <c>false</c>.
        /// </summary>
        public bool IsFalse => !IsTrue;

        /// <summary>
        /// Alias for <see cref="IsTrue"/>
        /// </summary>
        public bool Value => IsTrue;

        /// <summary>
        /// The field type associated with this value.
        /// </summary>
        public NavisionFieldType FieldType => NavisionFieldType.Boolean;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavisionBoolean"/> class.
        /// </summary>
        /// <param name="value">The value for this instance.</param>
        public NavisionBoolean(bool value)
        {
            this.IsTrue = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NavisionBoolean"/> class.
        /// </summary>
        /// <param name="value">The value for this instance.</param>
        public NavisionBoolean(int value)
        {
            // Only 0 and 1 are accepted. Values such as 2 or -1 throw CFrontException instead of
            // being taken as true.
            if (value != 1 && value != 0)
                throw new CFrontException(String.Format(Resources.InvalidBooleanValue, value.ToString(CultureInfo.InvariantCulture)));
            IsTrue = Convert.ToBoolean(value);
        }

        /// <summary>
        /// Converts the value of <paramref name="value"/> to a native Navision boolean.
        /// </summary>
        /// <param name="value">The value to be converted to a native Navision boolean.</param>
        /// <returns>A native Navision boolean type containing the value.</returns>
        public static implicit operator NavisionBoolean(NavisionValue value)
        {
            if (value.FieldType != NavisionFieldType.Boolean)
                throw new CFrontException(String.Format(Resources.IncorrectFieldType, NavisionFieldType.Boolean));

            // Only the first byte is read, and any nonzero byte gives true, e.g. 0x02. An empty
            // Bytes array makes BitConverter throw.
            return new NavisionBoolean(BitConverter.ToBoolean(value.Bytes, 0));
        }

        /// <summary>
        /// Returns true if x and y are true.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>true if x and y are true.</returns>
        public static bool And(NavisionBoolean x, NavisionBoolean y)
        {
            // The result is a plain bool, not a NavisionBoolean, and the type has no & or |
            // operator. Both arguments are already evaluated, so nothing is short-circuited.
            return (x.IsTrue && y.IsTrue);
        }

        /// <summary>
        /// Returns true if either x or y are true.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>true if either x or y are true.</returns>
        public static bool Or(NavisionBoolean x, NavisionBoolean y)
        {
            // Like And, this returns a plain bool, and both arguments are already evaluated.
            return (x.IsTrue || y.IsTrue);
        }


        /// <summary>
        /// Returns true only if either x or y are true; but not both.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>true only if either x or y are true; but not both.</returns>
        public static bool Xor(NavisionBoolean x, NavisionBoolean y)
        {
            return (x.IsTrue ^ y.IsTrue);
        }

        /// <summary>
        /// Returns true only if either x or y are true; but not both.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>true only if either x or y are true; but not both.</returns>
        public static bool operator ^(NavisionBoolean x, NavisionBoolean y)
        {
            // Also returns a plain bool, not a NavisionBoolean, so the result cannot be chained
            // with further NavisionBoolean operators.
            return Xor(x, y);
        }

        /// <summary>
        /// Determines whether two native Navision booleans have the same value.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns><c>true</c> if they are equal; otherwise, <c>false</c>.</returns>
        public static bool Equals(NavisionBoolean x, NavisionBoolean y)
        {
            return (x.IsTrue == y.IsTrue);
        }

        /// <summary>
        /// Determines whether two native Navision booleans have the same value.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns><c>true</c> if they are equal; otherwise, <c>false</c>.</returns>
        public static bool operator ==(NavisionBoolean x, NavisionBoolean y)
        {
            return Equals(x, y);
        }

        /// <summary>
        /// Determines whether two native Navision booleans have different values.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns><c>true</c> if they differ in value; otherwise, <c>false</c>.</returns>
        public static bool NotEquals(NavisionBoolean x, NavisionBoolean y)
        {
            return !Equals(x, y);
        }

        /// <summary>
        /// Determines whether two native Navision booleans have different values.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns><c>true</c> if they differ in value; otherwise, <c>false</c>.</returns>
        public static bool operator !=(NavisionBoolean x, NavisionBoolean y)
        {
            return !Equals(x, y);
        }

        /// <summary>
        /// Conversion of a String value or a Boolean value to a Navision Boolean type.
        /// </summary>
        /// <param name="s">A boolean value or a string representing a boolean value.</param>
        /// <returns>A Navision Boolean type.</returns>
        public static NavisionBoolean Parse(string s)
        {
            // A null string throws CFrontException. The length limit is MaxBinarySize characters,
            // even though only TRUE or FALSE give true.
            if (s == null || s.Length > Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture))
                throw new CFrontException(String.Format(Resources.InvalidNavisionString, Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture)));

            // Anything other than TRUE or FALSE, in any letter case, gives false without an
            // exception: "yes", "1", "" and " true" with a leading space all give false.
            // Convert.ToBoolean is reached only for those two words.
            return (string.Compare(s, "TRUE", true, CultureInfo.InvariantCulture) != 0 &&
                    string.Compare(s, "FALSE", true, CultureInfo.InvariantCulture) != 0)
                       ? new NavisionBoolean(false)
                       : new NavisionBoolean(Convert.ToBoolean(s, CultureInfo.InvariantCulture));
        }

        #region Extensions Functions

        /// <summary>
        /// Determines whether this instance and a specified object have the same value.
        /// </summary>
        /// <param name="x">A native Navision object.</param>
        /// <returns>true if obj is a native Navision boolean and its value is the same as this instance, otherwise, false.</returns>
        public override bool Equals(object x)
        {
            // An argument that is null or not exactly of this struct type gives false.
            if (x == null || x.GetType() != typeof(NavisionBoolean))
                return false;

            return Equals(this, (NavisionBoolean)x);
        }

        /// <summary>
        /// Determines whether this instance and a specified native Navision boolean object have the same value.
        /// </summary>
        /// <param name="x">A native Navision boolean object.</param>
        /// <returns>true if obj is a native Navision boolean and its value is the same as this instance, otherwise, false.</returns>
        public bool Equals(NavisionBoolean x)
        {
            return Equals(this, x);
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A hash code for the current native Navision boolean.</returns>
        public override int GetHashCode()
        {
            // ValueType hashing covers the single bool field, so equal values hash alike.
            return base.GetHashCode();
        }

        /// <summary>
        /// Converts the value of this instance to its equivalent string representation.
        /// </summary>
        /// <returns>The string representation of the value of this instance.</returns>
        public override string ToString()
        {
            // Gives "True" or "False", which Parse accepts back because it ignores case.
            return Convert.ToString(IsTrue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Get the native known memory representation of a value.
        /// </summary>
        /// <returns>A native byte array.</returns>
        public byte[] GetBytes()
        {
            // Gives one byte, 1 for true and 0 for false, which the NavisionValue conversion reads
            // back from the first byte.
            return BitConverter.GetBytes(this.IsTrue);
        }
        #endregion
    }
}
