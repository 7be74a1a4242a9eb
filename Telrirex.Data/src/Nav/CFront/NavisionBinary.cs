using System;
using System.Globalization;
using System.Text;
using Telrirex.Data;
using Telrirex.Data.Properties;

namespace Telrirex.Data.Nav.CFront
{
    /// <summary>
    /// Represents a native Navision binary value.
    /// </summary>
    internal readonly struct NavisionBinary
    {
        /// <summary>
        /// The array is held by reference. Value() and GetBytes() return this same array, so
        /// changes made through them change this value. A default instance holds null.
        /// </summary>
        private readonly byte[] memberBinary;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavisionBinary"/> class with a byte[] value.
        /// </summary>
        /// <param name="value">The byte[] value to be used as the binary value.</param>
        public NavisionBinary(byte[] value)
        {
            // Null, or an array longer than MaxBinarySize bytes, throws CFrontException. An empty
            // array is accepted.
            if (value == null || value.Length > Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture))
                throw new CFrontException(String.Format(Resources.InvalidNavisionValue, Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture)));

            memberBinary = value;
        }

        /// <summary>
        /// The field type associated with this value.
        /// </summary>
        public NavisionFieldType FieldType => NavisionFieldType.Binary;

        /// <summary>
        /// Converts the value of <paramref name="value"/> to a Navision Binary type.
        /// </summary>
        /// <param name="value">The value to be converted to a Navision Binary type.</param>
        /// <returns>A native Navision binary value containing the value.</returns>
        public static implicit operator NavisionBinary(NavisionValue value)
        {
            // The field bytes go straight to the constructor, so more than MaxBinarySize bytes
            // throws there.
            if (value.FieldType != NavisionFieldType.Binary)
                throw new CFrontException(String.Format(Resources.IncorrectFieldType, NavisionFieldType.Binary));

            return new NavisionBinary(value.Bytes);
        }

        /// <summary>
        /// Determines whether two native Navision binary have the same value.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>true if obj is a native Navision binary and its value is the same as this instance, otherwise, false.</returns>
        public static bool Equals(NavisionBinary x, NavisionBinary y)
        {
            return CFWrapper.CheckByteArray(x.memberBinary, y.memberBinary);
        }

        /// <summary>
        /// Determines whether two native Navision binary have the same value.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns><c>true</c> if they are equal; otherwise, <c>false</c>.</returns>
        public static bool operator ==(NavisionBinary x, NavisionBinary y)
        {
            return Equals(x, y);
        }

        /// <summary>
        /// Determines whether two native Navision binary have different values.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right.hand value.</param>
        /// <returns>true if obj is a native Navision binary and its value is not the same as this instance, otherwise, false.</returns>
        public static bool NotEquals(NavisionBinary x, NavisionBinary y)
        {
            return !Equals(x, y);
        }

        /// <summary>
        /// Determines whether two native Navision binary have different values.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right.hand value.</param>
        /// <returns>true if obj is a native Navision binary and its value is not the same as this instance, otherwise, false.</returns>
        public static bool operator !=(NavisionBinary x, NavisionBinary y)
        {
            return !Equals(x, y);
        }

        /// <summary>
        /// Conversion of a string value to a Navision Binary value.
        /// </summary>
        /// <param name="s">A string value representing the value to be converted to a Navision Binary type.</param>
        /// <returns>A Navision Binary.</returns>
        public static NavisionBinary Parse(string s)
        {
            // The limit is checked in UTF-16 characters, and the constructor checks the encoded
            // bytes again. With a multi-byte ANSI code page, a string inside this limit can still
            // be rejected.
            if (s == null || s.Length > Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture))
                throw new CFrontException(String.Format(Resources.InvalidNavisionString, Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture)));

            byte[] srcCode = Encoding.Unicode.GetBytes(s);
            // The bytes are in the system ANSI code page, which is Encoding.Default on .NET
            // Framework. Characters missing from that page are replaced by its fallback.
            return new NavisionBinary(Encoding.Convert(Encoding.Unicode, Encoding.Default, srcCode));
        }

        /// <summary>
        /// Get the byte array held by this value.
        /// </summary>
        public byte[] Value()
        {
            return memberBinary;
        }

        #region Extensions Functions

        /// <summary>
        /// Determines whether this instance and a specified object have the same value.
        /// </summary>
        /// <param name="x">A native Navision object.</param>
        /// <returns>true if obj is a native Navision binary and its value is the same as this instance, otherwise, false.</returns>
        public override bool Equals(object x)
        {
            // An argument that is null or not exactly of this struct type gives false.
            if (x == null || x.GetType() != typeof(NavisionBinary))
                return false;

            return Equals(this, (NavisionBinary)x);
        }

        /// <summary>
        /// Determines whether this instance and a specified native Navision binary have the same value.
        /// </summary>
        /// <param name="x">A native Navision binarys object.</param>
        /// <returns>true if obj is a native Navision binary and its value is the same as this instance, otherwise, false.</returns>
        public bool Equals(NavisionBinary x)
        {
            return Equals(this, x);
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A hash code for the current native Navision binary.</returns>
        public override int GetHashCode()
        {
            return NavByteConverter.GetBytesHashCode(memberBinary);
        }

        /// <summary>
        /// Converts this instance to its equivalent string representation.
        /// </summary>
        /// <returns>The string representation of the value of this instance.</returns>
        public override string ToString()
        {
            // The native library reads the stored bytes as OEM text before they become a .NET
            // string.
            return CFWrapper.Instance.OEM_To_AnsiBuff(memberBinary);
        }

        /// <summary>
        /// Get the native known memory representation of a value.
        /// </summary>
        /// <returns>A native byte array.</returns>
        public byte[] GetBytes()
        {
            return memberBinary;
        }
        #endregion
    }
}
