/*
 * Wraps a GUID field value as its raw bytes and converts between text and bytes through native
 * CFWrapper routines. Instances come from a System.Guid, from a NavisionValue tagged as Guid, from
 * Zero or from Parse. Equality and hashing work on the stored byte array. Text conversion in both
 * directions passes through an unmanaged block shaped like NavisionStructGUID.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Telrirex.Data.Nav.CFront
{
    internal struct NavisionGuid
    {
        /// <summary>
        /// A default instance leaves this null, so Value, ToString and the comparisons need an
        /// instance built by a constructor, Zero, Parse or the conversion.
        /// </summary>
        private byte[] memberGuid;

        public NavisionGuid(Guid value)
        {
            memberGuid = value.ToByteArray();
        }
        private NavisionGuid(byte[] value)
        {
            memberGuid = value;
        }
        /// <summary>
        /// Sets the field directly because the struct's default leaves the array null. The result
        /// holds the bytes of Guid.Empty.
        /// </summary>
        public static NavisionGuid Zero
        {
            get
            {
                NavisionGuid tempGuid;
                tempGuid.memberGuid = Guid.Empty.ToByteArray();
                return tempGuid;
            }
        }
        public Guid Value
        {
            get
            {
                return new Guid(memberGuid);
            }
        }
        public NavisionFieldType FieldType
        {
            get
            {
                return NavisionFieldType.Guid;
            }
        }

        #region Type Conversions

        /// <summary>
        /// Throws CFrontException unless the value is tagged as a Guid field, then keeps
        /// value.Bytes as the GUID bytes without checking their length.
        /// </summary>
        public static implicit operator NavisionGuid(NavisionValue value)
        {
            if (value.FieldType != NavisionFieldType.Guid)
            {
                throw new CFrontException(string.Format(Properties.Resources.IncorrectFieldType, NavisionFieldType.Guid));
            }
            return new NavisionGuid(value.Bytes);
        }        

        #endregion

        #region Comparison, Relational Operations

        /// <summary>
        /// Compares the two stored byte arrays through CFWrapper.CheckByteArray, and the == and !=
        /// operators both route here.
        /// </summary>
        public static bool Equals(NavisionGuid x, NavisionGuid y)
        {
            return CFWrapper.CheckByteArray(x.memberGuid, y.memberGuid);
        }

        public static bool operator ==(NavisionGuid x, NavisionGuid y)
        {
            return Equals(x, y);
        }

        public static bool NotEquals(NavisionGuid x, NavisionGuid y)
        {
            return !Equals(x, y);
        }

        public static bool operator !=(NavisionGuid x, NavisionGuid y)
        {
            return !Equals(x, y);
        }

        #endregion

        /// <summary>
        /// Rejects null, or text longer than NavisionSize.MaxBinarySize, with CFrontException.
        /// Valid text is handed to the native parser through String_To_GUID.
        /// </summary>
        public static NavisionGuid Parse(string s)
        {
            if (s == null || s.Length > Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture))
            {
                throw new CFrontException(string.Format(Properties.Resources.InvalidNavisionString, Convert.ToString((int)NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture)));
            }

            return new NavisionGuid(String_To_GUID(s));
        }

        /// <summary>
        /// Null or another type gives false.
        /// </summary>
        public override bool Equals(object x)
        {
            if (x == null || x.GetType() != typeof(NavisionGuid))
            {
                return false;
            }
            return Equals(this, (NavisionGuid)x);
        }
        public bool Equals(NavisionGuid x)
        {
            return Equals(this, x);
        }

        public override int GetHashCode()
        {
            return NavByteConverter.GetBytesHashCode(memberGuid);
        }

        public override string ToString()
        {
            return GUID_To_String(memberGuid);
        }

        /// <summary>
        /// Returns the stored array itself, so a caller that changes it also changes this value.
        /// </summary>
        public byte[] GetBytes()
        {
            return memberGuid;
        }

        private static byte[] String_To_GUID(string guidStringValue)
        {
            var tempGUID = new NavisionStructGUID();
            // The block is sized from the marshaled layout of NavisionStructGUID and is freed in
            // finally even if the native call throws.
            IntPtr intGUIDStruct = Marshal.AllocHGlobal(Marshal.SizeOf(tempGUID));
            try
            {
                var guidBytes = new byte[Marshal.SizeOf(tempGUID)];
                // Writes a default structure first, so the block starts from defined contents
                // before the native routine fills it.
                Marshal.StructureToPtr(tempGUID, intGUIDStruct, false);
                CFWrapper.Instance.String_To_GUID(intGUIDStruct, guidStringValue);
                // The whole block is copied back, so the result always has the structure's
                // marshaled size.
                Marshal.Copy(intGUIDStruct, guidBytes, 0, guidBytes.Length);
                return guidBytes;
            }
            finally
            {
                Marshal.FreeHGlobal(intGUIDStruct);
            }
        }

        private static string GUID_To_String(byte[] guidByteArray)
        {
            NavisionStructGUID tempGUID = new NavisionStructGUID();
            IntPtr intGUIDStruct = Marshal.AllocHGlobal(Marshal.SizeOf(tempGUID));
            try
            {
                byte[] byteBuffer = new byte[Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture)];
                // Copies exactly the structure's marshaled size from the array, so an array
                // shorter than that makes Marshal.Copy throw before the native call.
                Marshal.Copy(guidByteArray, 0, intGUIDStruct, Marshal.SizeOf(tempGUID));
                // The text buffer's length is passed as Int16, and the native output is converted
                // from OEM to ANSI on the next line.
                CFWrapper.Instance.GUID_To_String(byteBuffer, Convert.ToInt16(byteBuffer.Length), intGUIDStruct);
                return CFWrapper.Instance.OEM_To_AnsiBuff(byteBuffer);
            }
            finally
            {
                Marshal.FreeHGlobal(intGUIDStruct);
            }
        }

        private readonly struct NavisionStructGUID
        {
            [MarshalAs(UnmanagedType.U4)]
            readonly uint data1;

            [MarshalAs(UnmanagedType.U2)]
            readonly ushort data2;

            [MarshalAs(UnmanagedType.U2)]
            readonly ushort data3;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            readonly char[] data4;
        }
    }
}
