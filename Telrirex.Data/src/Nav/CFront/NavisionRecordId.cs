/*
 * Holds a record ID field value as its raw native bytes, and converts between text and those bytes
 * through CFWrapper. Values come only from a NavisionValue tagged RecordId or from Parse. Value
 * and ToString both rebuild the text from the bytes on every call. Text is converted to OEM bytes
 * before the native parser runs, and native output is converted back to ANSI.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Telrirex.Data.Nav.CFront
{
    internal readonly struct NavisionRecordId
    {
        /// <summary>
        /// Set only by the private constructor, so a default instance holds null.
        /// </summary>
        private readonly byte[] memberRecordID;
        private NavisionRecordId(byte[] value)
        {
            memberRecordID = value;
        }
        public string Value
        {
            get
            {
                // Calls into native code on every read; nothing is cached.
                return RecordID_To_String(memberRecordID);
            }
        }
        public NavisionFieldType FieldType
        {
            get
            {
                return NavisionFieldType.RecordId;
            }
        }

        #region Type Conversions
        public static implicit operator NavisionRecordId(NavisionValue value)
        {
            if (value.FieldType != NavisionFieldType.RecordId)
            {
                throw new CFrontException(string.Format(Properties.Resources.IncorrectFieldType, NavisionFieldType.RecordId));
            }
            return new NavisionRecordId(value.Bytes);
        }
        #endregion

        #region Comparison, Relational Operations
        public static bool Equals(NavisionRecordId x, NavisionRecordId y)
        {
            return CFWrapper.CheckByteArray(x.memberRecordID, y.memberRecordID);
        }

        public static bool operator ==(NavisionRecordId x, NavisionRecordId y)
        {
            return Equals(x, y);
        }

        public static bool NotEquals(NavisionRecordId x, NavisionRecordId y)
        {
            return !Equals(x, y);
        }

        public static bool operator !=(NavisionRecordId x, NavisionRecordId y)
        {
            return !Equals(x, y);
        }
        #endregion

        /// <summary>
        /// Text is limited to MaxBinarySize characters. The stored bytes always span
        /// MaxRecordIdSize, because String_To_RecordID copies the whole block back.
        /// </summary>
        public static NavisionRecordId Parse(string s)
        {
            if (s == null || s.Length > Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture))
            {
                throw new CFrontException(string.Format(Properties.Resources.InvalidNavisionString, Convert.ToString((int)NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture)));
            }
            return new NavisionRecordId(String_To_RecordID(s));
        }

        public override bool Equals(object x)
        {
            if (x == null || x.GetType() != typeof(NavisionRecordId))
            {
                return false;
            }
            return Equals(this, (NavisionRecordId)x);
        }

        public bool Equals(NavisionRecordId x)
        {
            return Equals(this, x);
        }

        public override int GetHashCode()
        {
            return NavByteConverter.GetBytesHashCode(memberRecordID);
        }

        public override string ToString()
        {
            return RecordID_To_String(memberRecordID);
        }

        public byte[] GetBytes()
        {
            return memberRecordID;
        }

        private static byte[] String_To_RecordID(string recordIDStringValue)
        {                     
            var tempStruct = new NavisionStructRecordID();
            // The block is sized by NavisionSize.MaxRecordIdSize rather than by the structure, so
            // the default structure written into it must fit within that size.
            IntPtr recordIdStruct = Marshal.AllocHGlobal(Convert.ToInt32(NavisionSize.MaxRecordIdSize, CultureInfo.InvariantCulture));
            try
            {                
                Marshal.StructureToPtr(tempStruct, recordIdStruct, false);
                // The native parser takes OEM-encoded bytes, so the text is converted before the
                // call.
                var byteBuffer = CFWrapper.Instance.Ansi_To_OEMBuff(recordIDStringValue);
                var byteRecordId = new byte[Convert.ToInt32(NavisionSize.MaxRecordIdSize, CultureInfo.InvariantCulture)];
                CFWrapper.Instance.String_2_RecordID(recordIdStruct, byteBuffer);
                Marshal.Copy(recordIdStruct, byteRecordId, 0, byteRecordId.Length);
                return byteRecordId;
            }
            finally
            {
                Marshal.FreeHGlobal(recordIdStruct);
            }
        }

        private static string RecordID_To_String(byte[] recordIDByteArray)
        {
            // The block matches the stored array's length, so bytes from a NavisionValue of any
            // length can be passed to the native formatter.
            var recordIdStruct = Marshal.AllocHGlobal(recordIDByteArray.Length);
            try
            {
                var byteBufferValue = new byte[Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture)];
                Marshal.Copy(recordIDByteArray, 0, recordIdStruct, recordIDByteArray.Length);
                // The output buffer holds MaxBinarySize bytes, and its length is passed as Int16.
                CFWrapper.Instance.RecordID_2_String(byteBufferValue, Convert.ToInt16(byteBufferValue.Length), recordIdStruct);
                return CFWrapper.Instance.OEM_To_AnsiBuff(byteBufferValue);
            }
            finally
            {
                Marshal.FreeHGlobal(recordIdStruct);
            }
        }

        /// <summary>
        /// Supplies the initial contents written into the unmanaged block: a table number followed
        /// by a fixed 220-element char array. Its fields are never read.
        /// </summary>
        private readonly struct NavisionStructRecordID
        {
            [MarshalAs(UnmanagedType.I4)]
            private readonly int tableNo;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 220)]
            readonly char[] keyDate;
        }
    }
}
