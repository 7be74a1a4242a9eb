/*
 * Holds a duration as a 64-bit signed integer and compares, parses and formats it. Values come
 * from a NavisionValue's bytes through the implicit conversion, or from Parse, which hands an
 * OEM-encoded string to the native wrapper's String_To_Duration and reads the 8-byte result back
 * as a long. ToString sends the long back to the native Duration_To_String, and GetBytes gives the
 * same 8-byte form the conversion reads. All comparisons and equality run in managed code on
 * Value.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Telrirex.Data.Properties;

namespace Telrirex.Data.Nav.CFront
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NavisionDuration
    {
        private NavisionDuration(long value)
            : this()
        {
            this.Value = value;
        }

        public long Value { get; private set; }

        public NavisionFieldType FieldType
        {
            get { return NavisionFieldType.Duration; }
        }

        public static implicit operator NavisionDuration(NavisionValue value)
        {
            // Bytes are read only after the field type is confirmed as Duration;
            // BitConverter.ToInt64 needs at least 8 bytes from index 0 and reads them in the
            // platform's byte order.
            if (value.FieldType != NavisionFieldType.Duration)
                throw new CFrontException(string.Format(Resources.IncorrectFieldType, NavisionFieldType.Duration));

            return new NavisionDuration {Value = BitConverter.ToInt64(value.Bytes, 0)};
        }

        public static int Compare(NavisionDuration x, NavisionDuration y)
        {
            // Returns 1, 0 or -1. The second test is reached only when x <= y, so passing it means
            // the values are equal: 5 vs 5 gives 0, while 3 vs 5 falls through to -1.
            if (x.Value > y.Value)
                return 1;
            if (x.Value >= y.Value)
                return 0;
            return -1;
        }

        public static bool Equals(NavisionDuration x, NavisionDuration y)
        {
            // FieldType is the constant Duration on every instance, so the result depends on Value
            // alone.
            return x.Value == y.Value && x.FieldType == y.FieldType;
        }

        public static bool operator ==(NavisionDuration x, NavisionDuration y)
        {
            return Equals(x, y);
        }

        public static bool NotEquals(NavisionDuration x, NavisionDuration y)
        {
            return !Equals(x, y);
        }

        public static bool operator !=(NavisionDuration x, NavisionDuration y)
        {
            return !Equals(x, y);
        }

        public static bool GreaterThan(NavisionDuration x, NavisionDuration y)
        {
            return x.Value > y.Value;
        }

        public static bool operator >(NavisionDuration x, NavisionDuration y)
        {
            return GreaterThan(x, y);
        }

        public static bool GreaterThanOrEqual(NavisionDuration x, NavisionDuration y)
        {
            return x.Value >= y.Value;
        }

        public static bool operator >=(NavisionDuration x, NavisionDuration y)
        {
            return GreaterThanOrEqual(x, y);
        }

        public static bool LessThan(NavisionDuration x, NavisionDuration y)
        {
            return x.Value < y.Value;
        }

        public static bool operator <(NavisionDuration x, NavisionDuration y)
        {
            return LessThan(x, y);
        }

        public static bool LessThanOrEqual(NavisionDuration x, NavisionDuration y)
        {
            return x.Value <= y.Value;
        }

        public static bool operator <=(NavisionDuration x, NavisionDuration y)
        {
            return LessThanOrEqual(x, y);
        }

        public static NavisionDuration Parse(string s)
        {
            // Null or over-long input is rejected before any native call; the limit is the same
            // MaxBinarySize that sizes the output buffer in Duration_To_String.
            if (s == null || s.Length > Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture))
                throw new CFrontException(string.Format(Resources.InvalidNavisionString, Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture)));

            return new NavisionDuration(String_To_Duration(s));
        }

        public override bool Equals(object x)
        {
            if (x == null || x.GetType() != typeof(NavisionDuration))
                return false;

            return Equals(this, (NavisionDuration)x);
        }

        public bool Equals(NavisionDuration x)
        {
            return Equals(this, x);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return Duration_To_String(Value);
        }

        //The next structure has to be binary compatible with the native struct NAVDURATION defined in "navcfex.h"
        [StructLayout(LayoutKind.Sequential)]
        private readonly struct NavisionStructDuration
        {
            [MarshalAs(UnmanagedType.U4)]
            private readonly uint lowPart;

            [MarshalAs(UnmanagedType.I4)]
            private readonly int highPart;
        }

        /**************************
         * 	METHODS
         *************************/

        public byte[] GetBytes()
        {
            // Produces the 8 bytes that the implicit conversion reads back with
            // BitConverter.ToInt64, so GetBytes and that conversion round-trip a value on the same
            // machine.
            return BitConverter.GetBytes(Value);
        }

        /**************************
		 * 	WRAPPER METHODS
		 *************************/

        private static long String_To_Duration(string durationStringValue)
        {
            // A one-element long array lets Marshal.Copy read the native struct back as a single
            // long; lowPart (uint) and highPart (int) laid out sequentially make up exactly 8
            // bytes.
            var resultBuffer = new long[1];
            //allocate navStructuredDuration buffer
            var navStructDuration = new NavisionStructDuration();
            int nStructSize = Marshal.SizeOf(navStructDuration);
            IntPtr ptrNavStructDuration = Marshal.AllocHGlobal(nStructSize);
            try
            {
                //fill it
                Marshal.StructureToPtr(navStructDuration, ptrNavStructDuration, false);
                // The native parser takes OEM-encoded bytes, so the string is converted from ANSI
                // first.
                byte[] convertedStringBuffer = CFWrapper.Instance.Ansi_To_OEMBuff(durationStringValue);
                CFWrapper.Instance.String_To_Duration(ptrNavStructDuration, convertedStringBuffer);
                Marshal.Copy(ptrNavStructDuration, resultBuffer, 0, resultBuffer.Length);
                return resultBuffer[0];
            }
            finally
            {
                Marshal.FreeHGlobal(ptrNavStructDuration);
            }
        }

        private static string Duration_To_String(long durationValue)
        {
            var bufferToConvert = new[] { durationValue };
            // The long is copied into 8 bytes of unmanaged memory, which the native formatter
            // reads through the pointer.
            IntPtr ptrLongBCD = Marshal.AllocHGlobal(sizeof(long));
            Marshal.Copy(bufferToConvert, 0, ptrLongBCD, bufferToConvert.Length);
            try
            {
                var convertedStringBuffer = new byte[Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture)];
                // The buffer length is passed as an Int16, so MaxBinarySize must fit in 16 bits or
                // Convert.ToInt16 throws; the OEM output is converted back to an ANSI string.
                CFWrapper.Instance.Duration_To_String(convertedStringBuffer, Convert.ToInt16(convertedStringBuffer.Length), ptrLongBCD);
                return CFWrapper.Instance.OEM_To_AnsiBuff(convertedStringBuffer);
            }
            finally
            {
                Marshal.FreeHGlobal(ptrLongBCD);
            }
        }
    }
}
