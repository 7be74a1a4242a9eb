using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Telrirex.Data;
using Telrirex.Data.Properties;

namespace Telrirex.Data.Nav.CFront
{
    /// <summary>
    /// Represents a native Navision 64-bit integer value.
    /// </summary>
    internal readonly struct NavisionBigInteger
    {
        /// <summary>
        /// The 64-bit integer value stored in this Navision integer type.
        /// </summary>
        public long Value { get; }

        /// <summary>
        /// The field type associated with this value.
        /// </summary>
        public NavisionFieldType FieldType => NavisionFieldType.BigInteger;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavisionBigInteger"/> structure using the specified long value.
        /// </summary>
        /// <param name="value">The 64-bit integer value.</param>
        public NavisionBigInteger(long value)
        {
            Value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NavisionBigInteger"/> structure using the specified Integer value.
        /// </summary>
        /// <param name="value">The 32-bit integer value.</param>
        public NavisionBigInteger(int value)
        {
            // Widening goes through the native S32_To_S64 rather than a C# cast, so the stored
            // long is whatever the native routine writes into the 8-byte buffer.
            Value = S32_To_S64(value);
        }

        /// <summary>
        /// Gets a Navision big integer with a value of 0.
        /// </summary>
        public static NavisionBigInteger Zero => new NavisionBigInteger(0);

        /// <summary>
        /// Gets a Navision big integer with the maximum 64-bit value.
        /// </summary>
        public static NavisionBigInteger MaxValue => new NavisionBigInteger(long.MaxValue);

        /// <summary>
        /// Gets a Navision big integer with the minimum 64-bit value.
        /// </summary>
        public static NavisionBigInteger MinValue => new NavisionBigInteger(long.MinValue);

        /// <summary>
        /// Converts the value of <paramref name="value"/> to a Navision big integer value.
        /// </summary>
        /// <param name="value">The value to be converted to a native Navision big integer.</param>
        /// <returns>A native Navision big integer containing the value.</returns>
        public static implicit operator NavisionBigInteger(NavisionValue value)
        {
            // Only a BigInteger field is accepted; any other field type throws CFrontException,
            // even when its bytes could be read as a long.
            if (value.FieldType != NavisionFieldType.BigInteger)
                throw new CFrontException(String.Format(Resources.IncorrectFieldType, NavisionFieldType.BigInteger));

            // Reads the first 8 bytes in machine byte order, which is little-endian on x86 and
            // x64. Bytes must hold at least 8 bytes or BitConverter throws, and any further bytes
            // are ignored.
            return new NavisionBigInteger(BitConverter.ToInt64(value.Bytes, 0));
        }


        /// <summary>
        /// Compares two native Navision integer values.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>1 if x>y, 0 if x=y, and -1 if x < y.</returns>
        public static int Compare(NavisionBigInteger x, NavisionBigInteger y)
        {
            // Returns exactly -1, 0 or 1 rather than a difference, so comparing long.MinValue with
            // 1 cannot overflow into the wrong sign.
            if (x.Value > y.Value)
                return 1;
            else if (x.Value < y.Value)
                return -1;
            else
                return 0;
        }

        /// <summary>
        /// Determines whether two native Navision big integers have the same value.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns><c>true</c> if they are equal; otherwise, <c>false</c>.</returns>
        public static bool Equals(NavisionBigInteger x, NavisionBigInteger y)
        {
            return (x.Value == y.Value);
        }

        /// <summary>
        /// Determines whether two native Navision big integers have the same value.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns><c>true</c> if they are equal; otherwise, <c>false</c>.</returns>
        public static bool operator ==(NavisionBigInteger x, NavisionBigInteger y)
        {
            return Equals(x, y);
        }

        /// <summary>
        /// Determines whether two native Navision big integers have different values.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right.hand value.</param>
        /// <returns><c>true</c> if they differ in value; otherwise, <c>false</c>.</returns>
        public static bool NotEquals(NavisionBigInteger x, NavisionBigInteger y)
        {
            return !Equals(x, y);
        }

        /// <summary>
        /// Determines whether two native Navision big integers have different values.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right.hand value.</param>
        /// <returns><c>true</c> if they differ in value; otherwise, <c>false</c>.</returns>
        public static bool operator !=(NavisionBigInteger x, NavisionBigInteger y)
        {
            return !Equals(x, y);
        }

        /// <summary>
        /// Determines whether a native Navision big integer is greater than another.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right.hand value.</param>
        /// <returns><c>true</c> if x>y; otherwise, <c>false</c>.</returns>
        public static bool GreaterThan(NavisionBigInteger x, NavisionBigInteger y)
        {
            return (x.Value > y.Value);
        }

        /// <summary>
        /// Determines whether a native Navision big integer is greater than another.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right.hand value.</param>
        /// <returns><c>true</c> if x>y; otherwise, <c>false</c>.</returns>
        public static bool operator >(NavisionBigInteger x, NavisionBigInteger y)
        {
            return GreaterThan(x, y);
        }

        /// <summary>
        /// Determines whether a native Navision big integer is greater than or equal to another.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right.hand value.</param>
        /// <returns><c>true</c> if x>=y; otherwise, <c>false</c>.</returns>
        public static bool GreaterThanOrEqual(NavisionBigInteger x, NavisionBigInteger y)
        {
            return (x.Value >= y.Value);
        }
        /// <summary>
        /// Determines whether a native Navision big integer is greater than or equal to another.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right.hand value.</param>
        /// <returns><c>true</c> if x>=y; otherwise, <c>false</c>.</returns>
        public static bool operator >=(NavisionBigInteger x, NavisionBigInteger y)
        {
            return GreaterThanOrEqual(x, y);
        }

        /// <summary>
        /// Determines whether a native Navision big integer is less than another.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right.hand value.</param>
        /// <returns><c>true</c> if x less than y; otherwise, <c>false</c>.</returns>
        public static bool LessThan(NavisionBigInteger x, NavisionBigInteger y)
        {
            return (x.Value < y.Value);
        }

        /// <summary>
        /// Determines whether a native Navision big integer is less than another.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right.hand value.</param>
        /// <returns><c>true</c> if x less than y; otherwise, <c>false</c>.</returns>
        public static bool operator <(NavisionBigInteger x, NavisionBigInteger y)
        {
            return LessThan(x, y);
        }

        /// <summary>
        /// Determines whether a native Navision big integer is less than or equal to another.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right.hand value.</param>
        /// <returns><c>true</c> if x <= y; otherwise, <c>false</c>.</returns>
        public static bool LessThanOrEqual(NavisionBigInteger x, NavisionBigInteger y)
        {
            return (x.Value <= y.Value);
        }

        /// <summary>
        /// Determines whether a native Navision big integer is less than or equal to another.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right.hand value.</param>
        /// <returns><c>true</c> if x <= y; otherwise, <c>false</c>.</returns>
        public static bool operator <=(NavisionBigInteger x, NavisionBigInteger y)
        {
            return LessThanOrEqual(x, y);
        }

        /// <summary>
        /// Computes the sum of two native Navision big integers.
        /// </summary>
        /// <param name="x">The left-hand big integer.</param>
        /// <param name="y">The right-hand big integer.</param>
        /// <returns>The sum of x and y.</returns>
        public static NavisionBigInteger Add(NavisionBigInteger x, NavisionBigInteger y)
        {
            // No range check is made here. Under C#'s default unchecked arithmetic, long.MaxValue
            // + 1 wraps to long.MinValue; a checked build throws OverflowException instead.
            return new NavisionBigInteger(x.Value + y.Value);
        }

        /// <summary>
        /// Computes the sum of two native Navision big integers.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>The sum of x and y.</returns>
        public static NavisionBigInteger operator +(NavisionBigInteger x, NavisionBigInteger y)
        {
            return Add(x, y);
        }

        /// <summary>
        /// Computes the difference of two native Navision big integers.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>The difference of x-y.</returns>
        public static NavisionBigInteger Subtract(NavisionBigInteger x, NavisionBigInteger y)
        {
            // Overflow follows the same unchecked or checked rule as Add, e.g. long.MinValue - 1.
            return new NavisionBigInteger(x.Value - y.Value);
        }

        /// <summary>
        /// Computes the difference of two native Navision big integers.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>The difference of x-y.</returns>
        public static NavisionBigInteger operator -(NavisionBigInteger x, NavisionBigInteger y)
        {
            return Subtract(x, y);
        }

        /// <summary>
        /// Computes the quotient of two native Navision big integers.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>The quotient of x/y.</returns>
        public static NavisionBigInteger Divide(NavisionBigInteger x, NavisionBigInteger y)
        {
            // Integer division truncates toward zero, so -7 / 2 gives -3. A zero y throws
            // DivideByZeroException, and long.MinValue / -1 throws OverflowException.
            return new NavisionBigInteger(x.Value / y.Value);
        }

        /// <summary>
        /// Computes the quotient of two native Navision big integers.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>The quotient of x/y.</returns>
        public static NavisionBigInteger operator /(NavisionBigInteger x, NavisionBigInteger y)
        {
            return Divide(x, y);
        }

        /// <summary>
        /// Compute the product of two native Navision big integers.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-handvalue.</param>
        /// <returns>The product of x*y.</returns>
        public static NavisionBigInteger Multiply(NavisionBigInteger x, NavisionBigInteger y)
        {
            // Overflow follows the same unchecked or checked rule as Add.
            return new NavisionBigInteger(x.Value * y.Value);
        }

        /// <summary>
        /// Compute the product of two native Navision big integers.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-handvalue.</param>
        /// <returns>The product of x*y.</returns>
        public static NavisionBigInteger operator *(NavisionBigInteger x, NavisionBigInteger y)
        {
            return Multiply(x, y);
        }


        /// <summary>
        /// Computes the remainder resulting from dividing two native Navision big integers.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>x-[(x/y)*y].</returns>
        public static NavisionBigInteger Modulus(NavisionBigInteger x, NavisionBigInteger y)
        {
            // The remainder takes the sign of x: -7 % 3 gives -1 and 7 % -3 gives 1. A zero y
            // throws DivideByZeroException.
            return new NavisionBigInteger(x.Value % y.Value);
        }

        /// <summary>
        /// Computes the remainder resulting from dividing two native Navision big integers.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>x-[(x/y)*y].</returns>
        public static NavisionBigInteger operator %(NavisionBigInteger x, NavisionBigInteger y)
        {
            return Modulus(x, y);
        }

        /// <summary>
        /// Conversion of a String value to a Navision big integer value.
        /// </summary>
        /// <param name="s">A string representing a big integer value.</param>
        /// <returns>A Navision big integer type.</returns>
        public static NavisionBigInteger Parse(string s)
        {
            // The limit counts UTF-16 characters before the OEM conversion. A null string throws
            // CFrontException, not ArgumentNullException.
            if (s == null || s.Length > Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture))
                throw new CFrontException(String.Format(Resources.InvalidNavisionString, Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture)));
            // Parsing is done by the native library, so the accepted formats and out-of-range
            // handling are its own, not those of long.Parse.
            return new NavisionBigInteger(String_To_S64(s));
        }
        #region Extensions Functions

        /// <summary>
        /// Determines whether this native Navision big integer and a specified object have the same value.
        /// </summary>
        /// <param name="x">A native Navision object.</param>
        /// <returns>true if obj is a native Navision big integer and its value is the same as this instance, otherwise, false.</returns>
        public override bool Equals(object x)
        {
            // An argument that is null or not exactly of this struct type gives false.
            if (x == null || x.GetType() != typeof(NavisionBigInteger))
                return false;

            return Equals(this, (NavisionBigInteger)x);
        }

        /// <summary>
        /// Determines whether this native Navision big integer and a specified native Navision big integer object has the same value.
        /// </summary>
        /// <param name="x">A native Navision big integer object.</param>
        /// <returns>true if obj is a native Navision big integer and its value is the same as this instance, otherwise, false.</returns>
        public bool Equals(NavisionBigInteger x)
        {
            return Equals(this, x);
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A hash code for the current native Navision big integer.</returns>
        public override int GetHashCode()
        {
            // ValueType hashing covers the single long field, so equal values hash alike, which
            // keeps it consistent with Equals.
            return base.GetHashCode();
        }

        /// <summary>
        /// Converts the numeric value of this instance to its equivalent string representation.
        /// </summary>
        /// <returns>The string representation of the value of this instance.</returns>
        public override string ToString()
        {
            // The text is produced natively and may differ from long.ToString.
            return S64_To_String(this.Value);
        }

        /// <summary>
        /// Converts the numeric value of this instance to its equivalent int representation.
        /// </summary>
        /// <returns>The int representation of the value of this instance.</returns>
        public int ToInt32()
        {
            // Narrowing goes through the native S64_To_S32, so values outside the int range are
            // handled there and not by a C# cast.
            return S64_To_S32(this.Value);
        }

        /// <summary>
        /// Converts the numeric value of this instance to its equivalent long representation.
        /// </summary>
        /// <returns>The long representation of the value of this instance.</returns>
        public long ToInt64()
        {
            return this.Value;
        }

        /// <summary>
        /// Get the native known memory representation of a value.
        /// </summary>
        /// <returns>A native known byte array.</returns>
        public byte[] GetBytes()
        {
            // Gives 8 bytes in machine byte order, the same layout the NavisionValue conversion
            // reads back with ToInt64.
            return BitConverter.GetBytes(this.Value);
        }
        #endregion

        #region InterOp Function
        /// <summary>
        /// Sequential layout of a 4-byte unsigned low word followed by a signed 4-byte high word, 8
        /// bytes in all. This matches a little-endian long, so the buffer copies straight into a
        /// long[]. Example: -1 has low word 0xFFFFFFFF and high word -1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private readonly struct NavisionStruct64
        {
            [MarshalAs(UnmanagedType.U4)]
            private readonly uint lowPart;

            [MarshalAs(UnmanagedType.I4)]
            private readonly int highPart;
        }

        private static long String_To_S64(string bigIntegerStringValue)
        {
            long[] int64Value = new long[1];
            NavisionStruct64 intStruct = new NavisionStruct64();
            // Sized from the struct, which is 8 bytes, to match the 64-bit value the native call
            // writes.
            IntPtr intStructPtr = Marshal.AllocHGlobal(Marshal.SizeOf<NavisionStruct64>(intStruct));

            try
            {
                // Writes the zeroed struct so the buffer starts at 0 instead of whatever
                // AllocHGlobal left there. fDeleteOld is false because nothing was marshalled into
                // it before.
                Marshal.StructureToPtr(intStruct, intStructPtr, false);
                // The native parser takes OEM bytes, so the .NET string is converted first.
                byte[] value = CFWrapper.Instance.Ansi_To_OEMBuff(bigIntegerStringValue);
                CFWrapper.Instance.String_2_S64(intStructPtr, value);
                // Copies the 8 bytes back as one long. The finally block frees the buffer even if
                // the native call throws.
                Marshal.Copy(intStructPtr, int64Value, 0, int64Value.Length);
                return int64Value[0];
            }
            finally
            {
                Marshal.FreeHGlobal(intStructPtr);
            }
        }

        private static string S64_To_String(long bigIntegerValue)

        {
            long[] values = { bigIntegerValue };
            IntPtr intPtr;

            // 8 bytes, the size of one long, to hold the input value for the native formatter.
            intPtr = Marshal.AllocHGlobal(8);
            Marshal.Copy(values, 0, intPtr, values.Length);

            try
            {
                // The output buffer is MaxBinarySize bytes. Convert.ToInt16 throws
                // OverflowException if that size ever exceeds 32767.
                byte[] bigIntegerString = new byte[Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture)];
                CFWrapper.Instance.S64_To_String(bigIntegerString, Convert.ToInt16(bigIntegerString.Length), intPtr);
                // The native text is OEM-encoded and is converted back before it is returned.
                return CFWrapper.Instance.OEM_To_AnsiBuff(bigIntegerString);
            }
            finally
            {
                Marshal.FreeHGlobal(intPtr);
            }
        }

        private static long S32_To_S64(int integerValue)
        {
            long[] int64Value = new long[1];
            IntPtr intPtr;

            NavisionStruct64 intStruct = new NavisionStruct64();
            NavisionStruct64 navStruct = intStruct;
            intPtr = Marshal.AllocHGlobal(Marshal.SizeOf<NavisionStruct64>(navStruct));
            // Zeroes the buffer first, so any bytes the native call leaves unwritten read as 0.
            Marshal.StructureToPtr(navStruct, intPtr, false);

            try
            {
                CFWrapper.Instance.S32_To_S64(intPtr, integerValue);
                Marshal.Copy(intPtr, int64Value, 0, int64Value.Length);
                return int64Value[0];
            }
            finally
            {
                Marshal.FreeHGlobal(intPtr);
            }
        }

        private static int S64_To_S32(long bigIntegerValue)
        {
            int[] int32Value = new int[1];
            long[] int64Value = { bigIntegerValue };
            IntPtr intPtr64, intPtr32;

            NavisionStruct64 intStruct = new NavisionStruct64();
            NavisionStruct64 navStruct = intStruct;
            intPtr64 = Marshal.AllocHGlobal(Marshal.SizeOf<NavisionStruct64>(navStruct));
            Marshal.StructureToPtr(navStruct, intPtr64, false);
            // Overwrites the zeroed buffer with the input long in machine byte order.
            Marshal.Copy(int64Value, 0, intPtr64, int64Value.Length);

            // Allocated at the 8-byte struct size, though only the first 4 bytes are read back as
            // the int.
            intPtr32 = Marshal.AllocHGlobal(Marshal.SizeOf<NavisionStruct64>(navStruct));

            try
            {
                CFWrapper.Instance.S64_To_S32(intPtr32, intPtr64);
                Marshal.Copy(intPtr32, int32Value, 0, int32Value.Length);
                return int32Value[0];
            }
            finally
            {
                // Both buffers are freed whether or not the native call throws.
                Marshal.FreeHGlobal(intPtr64);
                Marshal.FreeHGlobal(intPtr32);
            }
        }
        #endregion
    }
}
