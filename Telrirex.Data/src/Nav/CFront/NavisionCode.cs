using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Telrirex.Data;
using Telrirex.Data.Properties;

namespace Telrirex.Data.Nav.CFront
{
    /// <summary>
    /// Represents a native Code value.
    /// </summary>
    internal readonly struct NavisionCode
    {
        /// <summary>
        /// Size in bytes of the native buffer that String_To_Alpha writes into. The result copies
        /// tempAlpha.Length + 1 bytes out of it, so the OEM text must fit in 250 bytes.
        /// </summary>
        private const int AlphaBufferSize = 251;

        /// <summary>
        /// The array is held by reference. Value() and GetBytes() return this same array, so
        /// changes made through them change this value. A default instance holds null.
        /// </summary>
        private readonly byte[] memberCode;


        /// <summary>
        /// No length check is made here. Values arrive only through the field conversion, Parse and
        /// Add.
        /// </summary>
        private NavisionCode(byte[] value)
        {
            memberCode = value;
        }

        /// <summary>
        /// The field type associated with this value.
        /// </summary>
        public NavisionFieldType FieldType => NavisionFieldType.Code;

        /// <summary>
        /// Converts the value of <paramref name="value"/> to a native Navision code.
        /// </summary>
        /// <param name="value">The value to be converted.</param>
        /// <returns>A native <see cref="NavisionCode"/> containing the value.</returns>
        public static implicit operator NavisionCode(NavisionValue value)
        {
            if (value.FieldType != NavisionFieldType.Code)
                throw new CFrontException(String.Format(Resources.IncorrectFieldType, NavisionFieldType.Code));

            // The field bytes are taken as they are, with no length check and no native
            // re-encoding.
            return new NavisionCode(value.Bytes);
        }

        /// <summary>
        /// Determines whether two native Navision code have the same value.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>true if obj is a native Navision code and its value is the same as this instance, otherwise, false</returns>
        public static bool Equals(NavisionCode x, NavisionCode y)
        {
            return CFWrapper.CheckByteArray(x.memberCode, y.memberCode);
        }

        /// <summary>
        /// Determines whether two native Navision code have the same value.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>true if obj is a native Navision code and its value is the same as this instance, otherwise, false.</returns>
        public static bool operator ==(NavisionCode x, NavisionCode y)
        {
            return Equals(x, y);
        }

        /// <summary>
        /// Determines whether two native Navision code have different values.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right.hand value.</param>
        /// <returns>true if obj is a native Navision code and its value is the same as this instance, otherwise, false.</returns>
        public static bool NotEquals(NavisionCode x, NavisionCode y)
        {
            return !Equals(x, y);
        }

        /// <summary>
        /// Determines whether two native Navision code have different values.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right.hand value.</param>
        /// <returns>true if obj is a native Navision code and its value is the same as this instance, otherwise, false.</returns>
        public static bool operator !=(NavisionCode x, NavisionCode y)
        {
            return !Equals(x, y);
        }

        /// <summary>
        /// Computes the sum of two native Navision code.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>The sum of x and y.</returns>
        public static NavisionCode Add(NavisionCode x, NavisionCode y)
        {
            // The check adds the stored array lengths, and a value built by Parse holds one byte
            // more than its text. Example: "AB" and "CDE" are held as 3 and 4 bytes, so 7 is
            // checked, and the joined "ABCDE" is stored in 6.
            if (x.memberCode.Length + y.memberCode.Length > Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture))
                throw new CFrontException(String.Format(Resources.InvalidNavisionStringLength, Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture)));

            // The two values are joined as .NET text and encoded again, so the result carries one
            // extra byte instead of the two arrays placed end to end.
            return new NavisionCode(String_To_Alpha(x.ToString() + y.ToString()));
        }

        /// <summary>
        /// Computes the sum of two native Navision code.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>The sum of x and y.</returns>
        public static NavisionCode operator +(NavisionCode x, NavisionCode y)
        {
            return Add(x, y);
        }
        /// <summary>
        /// Conversion of a String value to a Navision Code type.
        /// </summary>
        /// <param name="s">A string representing a code value.</param>
        /// <returns>A Navision Code type.</returns>
        public static NavisionCode Parse(string s)
        {
            // The limit counts UTF-16 characters before the OEM conversion. A null string throws
            // CFrontException.
            if (s == null || s.Length > Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture))
                throw new CFrontException(String.Format(Resources.InvalidNavisionString, Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture)));

            return new NavisionCode(String_To_Alpha(s));
        }

        /// <summary>
        /// Get the natively known byte array of a value.
        /// </summary>
        /// <returns>A native Navision Code value.</returns>
        public byte[] Value()
        {
            return memberCode;
        }

        #region Extensions Functions
        /// <summary>
        /// Determines whether this instance and a specified object have the same value.
        /// </summary>
        /// <param name="x">A native Navision object.</param>
        /// <returns>true if obj is a native Navision code and its value is the same as this instance, otherwise, false.</returns>
        public override bool Equals(object x)
        {
            // An argument that is null or not exactly of this struct type gives false.
            if (x == null || x.GetType() != typeof(NavisionCode))
                return false;

            return Equals(this, (NavisionCode)x);
        }

        /// <summary>
        /// Determines whether this instance and a specified native Navision code have the same value.
        /// </summary>
        /// <param name="x">A native Navision code object.</param>
        /// <returns>true if obj is a native Navision code and its value is the same as this instance, otherwise, false.</returns>
        public bool Equals(NavisionCode x)
        {
            return Equals(this, x);
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A hash code for the current native Navision code.</returns>
        public override int GetHashCode()
        {
            return NavByteConverter.GetBytesHashCode(memberCode);
        }

        /// <summary>
        /// Converts the value of this instance to its equivalent string representation.
        /// </summary>
        /// <returns>The string representation of the value of this instance.</returns>
        public override string ToString()
        {
            // Decoded by the native Alpha_To_String and then converted from OEM text.
            return Alpha_To_String(memberCode);
        }

        /// <summary>
        /// Get the native known memory representation of a value.
        /// </summary>
        /// <returns>A native byte array.</returns>
        public byte[] GetBytes()
        {
            return memberCode;
        }
        #endregion

        #region Interop Function


        private static byte[] String_To_Alpha(string alphaStringValue)
        {
            IntPtr intPtr = Marshal.AllocHGlobal(AlphaBufferSize);

            try
            {
                // The native routine takes OEM bytes, so the string is converted first.
                byte[] tempAlpha = CFWrapper.Instance.Ansi_To_OEMBuff(alphaStringValue);
                // One byte longer than the OEM text. The same length is passed to the native call
                // and copied back from its buffer.
                byte[] alpha = new byte[tempAlpha.Length + 1];
                CFWrapper.Instance.String_To_Alpha(intPtr, Convert.ToInt16(tempAlpha.Length + 1), tempAlpha);
                Marshal.Copy(intPtr, alpha, 0, alpha.Length);

                return alpha;
            }
            finally
            {
                Marshal.FreeHGlobal(intPtr);
            }
        }

        private static string Alpha_To_String(byte[] alphaByteArray)
        {
            // Native copy of the stored bytes, the same length as the array.
            IntPtr intPtr = Marshal.AllocHGlobal(alphaByteArray.Length);
            byte[] text = new byte[alphaByteArray.Length];

            try
            {
                Marshal.Copy(alphaByteArray, 0, intPtr, alphaByteArray.Length);
                // The output text buffer is as long as the input array. Convert.ToInt16 throws
                // OverflowException above 32767 bytes.
                CFWrapper.Instance.Alpha_To_String(text, Convert.ToInt16(text.Length), intPtr);
                // The native text is OEM-encoded and is converted back before it is returned.
                return CFWrapper.Instance.OEM_To_AnsiBuff(text);
            }
            finally
            {
                Marshal.FreeHGlobal(intPtr);
            }
        }
        #endregion
    }
}
