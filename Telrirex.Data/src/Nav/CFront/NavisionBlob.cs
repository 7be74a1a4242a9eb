using System;
using System.Globalization;
using System.Text;
using Telrirex.Data;
using Telrirex.Data.Properties;

namespace Telrirex.Data.Nav.CFront
{
    /// <summary>
    /// Represents a native Navisonblob value. The actual blob is represented as a binary value.
    /// </summary>
    internal readonly struct NavisionBlob
    {
        /// <summary>
        /// The array is held by reference. Value() and GetBytes() return this same array, so
        /// changes made through them change this value. A default instance holds null.
        /// </summary>
        private readonly byte[] memberBlob;
        /// <summary>
        /// Initializes a new instance of the <see cref="NavisionBlob"/> class with a byte[] value.
        /// </summary>
        /// <param name="value">The byte[] value to be used as the binary value.</param>
        public NavisionBlob(byte[] value)
        {
            // The limit here is MaxBlobSize, not the MaxBinarySize used by NavisionBinary. Null or
            // a longer array throws CFrontException; an empty array is accepted.
            if (value == null || value.Length > Convert.ToInt32(NavisionSize.MaxBlobSize, CultureInfo.InvariantCulture))
                throw new CFrontException(String.Format(Resources.InvalidNavisionValue, Convert.ToInt32(NavisionSize.MaxBlobSize, CultureInfo.InvariantCulture)));

            memberBlob = value;
        }

        /// <summary>
        /// The field type associated with this value.
        /// </summary>
        public NavisionFieldType FieldType => NavisionFieldType.Blob;

        /// <summary>
        /// Converts the value of <paramref name="value"/> to a Navision Blob value.
        /// </summary>
        /// <param name="value">The value to be converted to a native Navision blob.</param>
        /// <returns>A native Navision blob containing the value.</returns>
        public static implicit operator NavisionBlob(NavisionValue value)
        {
            // The field bytes go straight to the constructor, so more than MaxBlobSize bytes
            // throws there.
            if (value.FieldType != NavisionFieldType.Blob)
                throw new CFrontException(String.Format(Resources.IncorrectFieldType, NavisionFieldType.Blob));

            return new NavisionBlob(value.Bytes);
        }

        /// <summary>
        /// Determines whether two native Navision blobs have the same value.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>Returns true if it the native Navision blobs x and y are equal; otherweise, false.</returns>
        public static bool Equals(NavisionBlob x, NavisionBlob y)
        {
            return CFWrapper.CheckByteArray(x.memberBlob, y.memberBlob);
        }

        /// <summary>
        /// Determines whether two native Navision blobs have the same value.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns><c>true</c> if they are equal; otherwise, <c>false</c>.</returns>
        public static bool operator ==(NavisionBlob x, NavisionBlob y)
        {
            return Equals(x, y);
        }

        /// <summary>
        /// Determines whether two native Navision blobs have different values.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>Returns true if it the native Navision blobs x and y are not equal; otherweise, false.</returns>
        public static bool NotEquals(NavisionBlob x, NavisionBlob y)
        {
            return !Equals(x, y);
        }

        /// <summary>
        /// Determines whether two native Navision blobs have different values.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>Returns true if it the native Navision blobs x and y are not equal; otherweise, false.</returns>
        public static bool operator !=(NavisionBlob x, NavisionBlob y)
        {
            return !Equals(x, y);
        }

        /// <summary>
        /// Conversion of a string value to a Navision Blob value.
        /// </summary>
        /// <param name="s">A string value representing the value to be converted.</param>
        /// <returns>A Navision blob.</returns>
        public static NavisionBlob Parse(string s)
        {
            // The limit counts UTF-16 characters. The constructor checks the encoded bytes again,
            // so a multi-byte ANSI code page can still cause a rejection.
            if (s == null || s.Length > Convert.ToInt32(NavisionSize.MaxBlobSize, CultureInfo.InvariantCulture))
                throw new CFrontException(String.Format(Resources.InvalidNavisionString, Convert.ToInt32(NavisionSize.MaxBlobSize, CultureInfo.InvariantCulture)));
            byte[] srcCode = Encoding.Unicode.GetBytes(s);
            // The bytes are in the system ANSI code page, which is Encoding.Default on .NET
            // Framework. Characters missing from that page are replaced by its fallback.
            return new NavisionBlob(Encoding.Convert(Encoding.Unicode, Encoding.Default, srcCode));
        }

        /// <summary>
        /// Get the byte array held by this value.
        /// </summary>
        public byte[] Value()
        {
            return memberBlob;
        }

        #region Extensions Functions
        /// <summary>
        /// Determines whether this instance and a specified object have the same value.
        /// </summary>
        /// <param name="x">A native Navision object.</param>
        /// <returns>true if obj is a native Navision BLOB and its value is the same as this instance, otherwise, false.</returns>
        public override bool Equals(object x)
        {
            // An argument that is null or not exactly of this struct type gives false.
            if (x == null || x.GetType() != typeof(NavisionBlob))
                return false;
            return Equals(this, (NavisionBlob)x);
        }

        /// <summary>
        /// Determines whether this instance and a specified native Navision blob have the same value.
        /// </summary>
        /// <param name="x">A native Navision blob.</param>
        /// <returns>true if obj is a native Navisions binary and its value is the same as this instance, otherwise, false.</returns>
        public bool Equals(NavisionBlob x)
        {
            return Equals(this, x);
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A hash code for the current native Navision blob.</returns>
        public override int GetHashCode()
        {
            return NavByteConverter.GetBytesHashCode(memberBlob);
        }

        /// <summary>
        /// Converts this instance to its equivalent string representation.
        /// </summary>
        /// <returns>The string representation of the value of this instance.</returns>
        public override string ToString()
        {
            // The native library reads the stored bytes as OEM text before they become a .NET
            // string.
            return CFWrapper.Instance.OEM_To_AnsiBuff(memberBlob);
        }

        /// <summary>
        /// Get the native known memory representation of a value.
        /// </summary>
        /// <returns>A native byte array.</returns>
        public byte[] GetBytes()
        {
            return memberBlob;
        }

        #endregion
    }
}
