/*
 * Holds a table filter field value as its raw native bytes, and converts between filter text and
 * those bytes through CFWrapper. Values come only from a NavisionValue tagged TableFilter or from
 * Parse. Value and ToString both rebuild the text from the bytes through native code on every
 * call. Parsing converts the text to OEM bytes first, and formatting converts the native output
 * back to ANSI. Equality and hashing work on the stored byte array.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Telrirex.Data.Nav.CFront
{
    internal readonly struct NavisionTableFilter
    {
        /// <summary>
        /// Set only by the private constructor, so a default instance holds null and Value or
        /// ToString on it fails.
        /// </summary>
        private readonly byte[] memberTableFilter;

        private NavisionTableFilter(byte[] value)
        {
            memberTableFilter = value;
        }
        public string Value
        {
            get
            {
                return TableFilter_To_String(memberTableFilter);
            }
        }
        public NavisionFieldType FieldType
        {
            get
            {
                return NavisionFieldType.TableFilter;
            }
        }

        #region Type Conversions
        /// <summary>
        /// Throws CFrontException unless the value is tagged TableFilter, then keeps value.Bytes
        /// without checking their length.
        /// </summary>
        public static implicit operator NavisionTableFilter(NavisionValue value)
        {
            if (value.FieldType != NavisionFieldType.TableFilter)
            {
                throw new CFrontException(string.Format(Properties.Resources.IncorrectFieldType, NavisionFieldType.TableFilter));
            }
            return new NavisionTableFilter(value.Bytes);
        }
        #endregion

        #region Comparison, Relational Operations
        public static bool Equals(NavisionTableFilter x, NavisionTableFilter y)
        {
            return CFWrapper.CheckByteArray(x.memberTableFilter, y.memberTableFilter);
        }

        public static bool operator ==(NavisionTableFilter x, NavisionTableFilter y)
        {
            return Equals(x, y);
        }

        public static bool NotEquals(NavisionTableFilter x, NavisionTableFilter y)
        {
            return !Equals(x, y);
        }

        public static bool operator !=(NavisionTableFilter x, NavisionTableFilter y)
        {
            return !Equals(x, y);
        }
        #endregion

        /// <summary>
        /// Input text is limited to MaxBinarySize characters, while the stored bytes always span
        /// MaxTableFilterSize, because the whole block is copied back.
        /// </summary>
        public static NavisionTableFilter Parse(string s)
        {
            if (s == null || s.Length > Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture))
            {
                throw new CFrontException(string.Format(Properties.Resources.InvalidNavisionString, Convert.ToString((int)NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture)));
            }
            return new NavisionTableFilter(String_To_TableFilter(s));
        }

        /// <summary>
        /// Null or another type gives false; a boxed NavisionTableFilter is compared by its bytes.
        /// </summary>
        public override bool Equals(object x)
        {
            if (x == null || x.GetType() != typeof(NavisionTableFilter))
            {
                return false;
            }
            return Equals(this, (NavisionTableFilter)x);
        }
        public bool Equals(NavisionTableFilter x)
        {
            return Equals(this, x);
        }

        public override int GetHashCode()
        {
            return NavByteConverter.GetBytesHashCode(memberTableFilter);
        }

        public override string ToString()
        {
            return TableFilter_To_String(memberTableFilter);
        }

        /// <summary>
        /// Returns the stored array itself, not a copy, so changes a caller makes to it also change
        /// this value.
        /// </summary>
        public byte[] GetBytes()
        {
            return memberTableFilter;
        }

        private static byte[] String_To_TableFilter(string tableFilterStringValue)
        {
            var tempStruct = new NavisionStructTableFilter();
            // The block is sized by NavisionSize.MaxTableFilterSize, so the default structure
            // written into it must fit within that size. The block is freed in finally.
            IntPtr globalPtr = Marshal.AllocHGlobal(Convert.ToInt32(NavisionSize.MaxTableFilterSize, CultureInfo.InvariantCulture));
            try
            {
                byte[] bytrTableFilter = new byte[Convert.ToInt32(NavisionSize.MaxTableFilterSize, CultureInfo.InvariantCulture)];
                Marshal.StructureToPtr(tempStruct, globalPtr, false);
                // The native parser takes OEM-encoded bytes, so the text is converted before the
                // call.
                byte[] bytBuffer = CFWrapper.Instance.Ansi_To_OEMBuff(tableFilterStringValue);
                CFWrapper.Instance.String_2_TableFilter(globalPtr, bytBuffer);
                Marshal.Copy(globalPtr, bytrTableFilter, 0, bytrTableFilter.Length);
                return bytrTableFilter;
            }
            finally
            {
                Marshal.FreeHGlobal(globalPtr);
            }
        }

        private static string TableFilter_To_String(byte[] tableFilterByteArray)
        {
            // The block matches the stored array's length, so bytes from a NavisionValue of any
            // length can be formatted.
            IntPtr globalPtr = Marshal.AllocHGlobal(tableFilterByteArray.Length);
            try
            {
                // Unlike the record ID and GUID formatters, the text buffer here is
                // MaxTableFilterSize bytes, and its length is passed as Int16.
                byte[] stringBuffer = new byte[Convert.ToInt32(NavisionSize.MaxTableFilterSize, CultureInfo.InvariantCulture)];
                Marshal.Copy(tableFilterByteArray, 0, globalPtr, tableFilterByteArray.Length);
                CFWrapper.Instance.TableFilter_2_String(stringBuffer, Convert.ToInt16(stringBuffer.Length), globalPtr);
                return CFWrapper.Instance.OEM_To_AnsiBuff(stringBuffer);
            }
            finally
            {
                Marshal.FreeHGlobal(globalPtr);
            }
        }

        /// <summary>
        /// Supplies the initial contents written into the unmanaged block: three ints, an unsigned
        /// short, then char arrays of 4 and 234 elements. Its fields are never read.
        /// </summary>
        private readonly struct NavisionStructTableFilter
        {
            [MarshalAs(UnmanagedType.I4)]
            private readonly int tableNo;

            [MarshalAs(UnmanagedType.I4)]
            private readonly int size;

            [MarshalAs(UnmanagedType.I4)]
            private readonly int fieldNo;

            [MarshalAs(UnmanagedType.U2)]
            private readonly ushort fieldType;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            readonly char[] expression;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 234)]
            readonly char[] fill;
        }
    }
}
