/*
 * Represents a 32-bit integer field value held directly as an int, with comparison, arithmetic,
 * parsing and byte conversion. Conversion between 64-bit and 32-bit values goes through native
 * CFWrapper routines, using an unmanaged eight-byte block laid out as NavisionStruct64. Arithmetic
 * and comparisons use ordinary C# int operations on Value. Values arrive from an int, a long, a
 * NavisionValue tagged as Integer, or Parse. GetBytes and the NavisionValue conversion round-trip
 * the four bytes through BitConverter.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Telrirex.Data.Nav.CFront
{
    internal readonly struct NavisionInteger
    {
        #region Structs
        /// <summary>
        /// An unsigned low half followed by a signed high half, giving the eight-byte block the
        /// native 64-bit routines read and write. Only its size and zeroed contents are used here.
        /// </summary>
        private readonly struct NavisionStruct64
        {
            [MarshalAs(UnmanagedType.U4)]
            readonly uint lowPart;
            [MarshalAs(UnmanagedType.I4)]
            readonly int highPart;
        }

        #endregion

        /// <summary>
        /// Narrows the long through the native S64_To_S32 rather than a C# cast, so the result for
        /// out-of-range values depends on that routine.
        /// </summary>
        public NavisionInteger(long value)
        {
            Value = S64_To_S32(value);
        }
        public NavisionInteger(int value)
        {
            Value = value;
        }
        public static NavisionInteger MaxValue
        {
            get
            {
                return new NavisionInteger(int.MaxValue);
            }
        }
        public static NavisionInteger MinValue
        {
            get
            {
                return new NavisionInteger(int.MinValue);
            }
        }
        public static NavisionInteger Zero
        {
            get
            {
                return new NavisionInteger(0);
            }
        }
        public int Value
        {
            get;
        }
        public NavisionFieldType FieldType
        {
            get
            {
                return NavisionFieldType.Integer;
            }
        }

        #region Type Conversions
        /// <summary>
        /// Throws CFrontException unless the value is tagged Integer, then reads the first four
        /// bytes with BitConverter in machine byte order, matching GetBytes.
        /// </summary>
        public static implicit operator NavisionInteger(NavisionValue value)
        {
            if (value.FieldType != NavisionFieldType.Integer)
            {
                throw new CFrontException(string.Format(Properties.Resources.IncorrectFieldType, NavisionFieldType.Integer));
            }
            return new NavisionInteger(
                BitConverter.ToInt32(value.Bytes, 0));
        }
        
        #endregion

        #region Comparison, Relational Operations
        /// <summary>
        /// Returns only -1, 0 or 1. For example, Compare(7, 3) gives 1 and Compare(3, 7) gives -1.
        /// </summary>
        public static int Compare(NavisionInteger x, NavisionInteger y)
        {
            if (x.Value > y.Value)
            {
                return 1;
            }
            else if (x.Value < y.Value)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }

        public static bool Equals(NavisionInteger x, NavisionInteger y)
        {
            return x.Value == y.Value;
        }

        public static bool operator ==(NavisionInteger x, NavisionInteger y)
        {
            return Equals(x, y);
        }

        public static bool NotEquals(NavisionInteger x, NavisionInteger y)
        {
            return !Equals(x, y);
        }

        public static bool operator !=(NavisionInteger x, NavisionInteger y)
        {
            return !Equals(x, y);
        }

        public static bool GreaterThan(NavisionInteger x, NavisionInteger y)
        {
            return x.Value > y.Value;
        }

        public static bool operator >(NavisionInteger x, NavisionInteger y)
        {
            return GreaterThan(x, y);
        }

        public static bool GreaterThanOrEqual(NavisionInteger x, NavisionInteger y)
        {
            return x.Value >= y.Value;
        }

        public static bool operator >=(NavisionInteger x, NavisionInteger y)
        {
            return GreaterThanOrEqual(x, y);
        }

        public static bool LessThan(NavisionInteger x, NavisionInteger y)
        {
            return x.Value < y.Value;
        }

        public static bool operator <(NavisionInteger x, NavisionInteger y)
        {
            return LessThan(x, y);
        }

        public static bool LessThanOrEqual(NavisionInteger x, NavisionInteger y)
        {
            return x.Value <= y.Value;
        }

        public static bool operator <=(NavisionInteger x, NavisionInteger y)
        {
            return LessThanOrEqual(x, y);
        }

        #endregion

        #region Arithmetic Operations
        public static NavisionInteger Add(NavisionInteger x, NavisionInteger y)
        {
            return new NavisionInteger(x.Value + y.Value);
        }

        public static NavisionInteger operator +(NavisionInteger x, NavisionInteger y)
        {
            return Add(x, y);
        }

        public static NavisionInteger Subtract(NavisionInteger x, NavisionInteger y)
        {
            return new NavisionInteger(x.Value - y.Value);
        }

        public static NavisionInteger operator -(NavisionInteger x, NavisionInteger y)
        {
            return Subtract(x, y);
        }

        /// <summary>
        /// Integer division truncates toward zero, so 7 / 2 gives 3 and -7 / 2 gives -3. A zero
        /// divisor throws DivideByZeroException.
        /// </summary>
        public static NavisionInteger Divide(NavisionInteger x, NavisionInteger y)
        {
            return new NavisionInteger(x.Value / y.Value);
        }

        public static NavisionInteger operator /(NavisionInteger x, NavisionInteger y)
        {
            return Divide(x, y);
        }

        public static NavisionInteger Multiply(NavisionInteger x, NavisionInteger y)
        {
            return new NavisionInteger(x.Value * y.Value);
        }

        public static NavisionInteger operator *(NavisionInteger x, NavisionInteger y)
        {
            return Multiply(x, y);
        }

        /// <summary>
        /// The remainder takes the sign of the dividend, so -7 % 3 gives -1. A zero divisor throws
        /// DivideByZeroException.
        /// </summary>
        public static NavisionInteger Modulus(NavisionInteger x, NavisionInteger y)
        {
            return new NavisionInteger(x.Value % y.Value);
        }

        public static NavisionInteger operator %(NavisionInteger x, NavisionInteger y)
        {
            return Modulus(x, y);
        }
        #endregion

        /// <summary>
        /// Null, or text longer than MaxBinarySize, throws CFrontException. Otherwise
        /// Convert.ToInt32 parses with the invariant culture, so "-42" gives -42. Empty or
        /// non-numeric text throws FormatException, and a number outside the int range throws
        /// OverflowException.
        /// </summary>
        public static NavisionInteger Parse(string s)
        {
            if (s == null || s.Length > Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture))
            {
                throw new CFrontException(string.Format(Properties.Resources.InvalidNavisionString, Convert.ToString((int)NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture)));
            }

            return new NavisionInteger(Convert.ToInt32(s, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Widens through the native S32_2_S64 routine rather than a C# conversion.
        /// </summary>
        public long ToInt64()
        {
            return S32_To_S64(Value);
        }

        /// <summary>
        /// Null or another type gives false.
        /// </summary>
        public override bool Equals(object x)
        {
            if (x == null || x.GetType() != typeof(NavisionInteger))
            {
                return false;
            }
            return Equals(this, (NavisionInteger)x);
        }
        public bool Equals(NavisionInteger x)
        {
            return Equals(this, x);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// The invariant culture gives plain digits with a leading minus and no group separators,
        /// so -1234 becomes "-1234".
        /// </summary>
        public override string ToString()
        {
            return Value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Produces four bytes in the machine's byte order, so on a little-endian machine 1 becomes
        /// 01 00 00 00.
        /// </summary>
        public byte[] GetBytes()
        {
            return BitConverter.GetBytes(Value);
        }

        private static int S64_To_S32(long bigIntegerValue)
        {
            // This one-element array receives the four result bytes copied back from the target
            // block.
            var integerValue = new int[1];
            var bigIntegerValueArray = new long[] { bigIntegerValue };
            NavisionStruct64 tempStruct = new NavisionStruct64();
            var intPtrSource = Marshal.AllocHGlobal(Marshal.SizeOf(tempStruct));
            // Writes a zeroed structure, then overwrites all eight bytes with the long, so the
            // source block holds the 64-bit value in the machine's layout.
            Marshal.StructureToPtr(tempStruct, intPtrSource, false);
            Marshal.Copy(bigIntegerValueArray, 0, intPtrSource, bigIntegerValueArray.Length);

            // The target block has the same eight-byte size, but only its first four bytes are
            // read back as the result.
            var intPtrTarget = Marshal.AllocHGlobal(Marshal.SizeOf(tempStruct));
            try
            {
                CFWrapper.Instance.S64_To_S32(intPtrTarget, intPtrSource);
                Marshal.Copy(intPtrTarget, integerValue, 0, integerValue.Length);
                return integerValue[0];
            }
            finally
            {
                // Both unmanaged blocks are released whether or not the native call throws.
                Marshal.FreeHGlobal(intPtrSource);
                Marshal.FreeHGlobal(intPtrTarget);
            }
        }

        private static long S32_To_S64(int integer32Value)
        {
            long[] bigIntegerValue = new long[1];
            NavisionStruct64 tempStruct = new NavisionStruct64();
            var intPtrTarget = Marshal.AllocHGlobal(Marshal.SizeOf(tempStruct));
            // The zeroed structure gives the block defined contents before the native routine
            // writes the 64-bit result. That result is then copied out as a single long.
            Marshal.StructureToPtr(tempStruct, intPtrTarget, false);
            try
            {
                CFWrapper.Instance.S32_2_S64(intPtrTarget, integer32Value);
                Marshal.Copy(intPtrTarget, bigIntegerValue, 0, bigIntegerValue.Length);
                return bigIntegerValue[0];
            }
            finally
            {
                Marshal.FreeHGlobal(intPtrTarget);
            }
        }
    }
}
