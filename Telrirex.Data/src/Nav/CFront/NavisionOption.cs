/*
 * Holds an option field value as the four bytes of its zero-based index, and converts between that
 * index and the option captions. The captions come from the table's field definition through
 * CFWrapper.FieldOptionStr as one comma-separated string. Because of that, Parse and the captioned
 * ToString need a table handle and field number, and both check that the field's base type is
 * Option. Equality and hashing work on the stored bytes.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Telrirex.Data.Nav.CFront
{
    internal struct NavisionOption
    {
        /// <summary>
        /// A default instance holds null here, and Parse relies on that null to detect that no
        /// caption matched.
        /// </summary>
        private byte[] memberOption;

        public NavisionOption(int value)
        {
            memberOption = BitConverter.GetBytes(value);
        }
        private NavisionOption(byte[] value)
        {
            memberOption = value;
        }
        public int Value
        {
            get
            {
                return BitConverter.ToInt32(memberOption, 0);
            }
        }
        public NavisionFieldType FieldType
        {
            get
            {
                return NavisionFieldType.Option;
            }
        }

        #region Type Conversions
        public static implicit operator NavisionOption(NavisionValue value)
        {
            if (value.FieldType != NavisionFieldType.Option)
            {
                throw new CFrontException(string.Format(Properties.Resources.IncorrectFieldType, NavisionFieldType.Option));
            }
            // Keeps value.Bytes as the index bytes; only the field type is checked, not the
            // length.
            return new NavisionOption(value.Bytes);            
        }
        #endregion

        #region Comparison, Relational Operations
        public static bool Equals(NavisionOption x, NavisionOption y)
        {
            return CFWrapper.CheckByteArray(x.memberOption, y.memberOption);
        }

        public static bool operator ==(NavisionOption x, NavisionOption y)
        {
            return Equals(x, y);
        }

        public static bool NotEquals(NavisionOption x, NavisionOption y)
        {
            return !Equals(x, y);
        }

        public static bool operator !=(NavisionOption x, NavisionOption y)
        {
            return !Equals(x, y);
        }

        #endregion

        public static NavisionOption Parse(string s, int tableHandle, int fieldNo)
        {
            if (s == null || s.Length > Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture))
            {
                throw new CFrontException(string.Format(Properties.Resources.InvalidNavisionString, Convert.ToString((int)NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture)));
            }

            if (CFWrapper.Instance.FieldTypeBase(tableHandle, fieldNo) != NavisionFieldType.Option)
            {
                throw new CFrontException(string.Format(Properties.Resources.IncorrectFieldType, NavisionFieldType.Option));
            }

            var memberOption = new NavisionOption();
            int index = 0;
            // Picks the first caption equal to s, ignoring case under the current culture. With
            // captions "Open,Released", the text "released" stores index 1. A duplicate caption
            // resolves to its first position.
            foreach (string option in PrivateFieldOption(tableHandle, fieldNo).Split(",".ToCharArray()))
            {
                if (String.Compare(option, s, true, CultureInfo.CurrentCulture) == 0)
                {
                    memberOption.memberOption = BitConverter.GetBytes(index);
                    break;
                }
                index++;
            }
            // A field that is still null means no caption matched, and this throws
            // CFrontException.
            if (memberOption.memberOption == null)
            {
                throw new CFrontException(string.Format(Properties.Resources.InvalidOptionString, Convert.ToString((int)NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture)));
            }
            return memberOption;
        }

        /// <summary>
        /// Null or another type gives false; a boxed NavisionOption is compared by its bytes.
        /// </summary>
        public override bool Equals(object x)
        {
            if (x == null || x.GetType() != typeof(NavisionOption))
            {
                return false;
            }
            return Equals(this, (NavisionOption)x);
        }
        public bool Equals(NavisionOption x)
        {
            return Equals(this, x);
        }

        public override int GetHashCode()
        {
            return NavByteConverter.GetBytesHashCode(memberOption);
        }

        /// <summary>
        /// Gives the numeric index, not the caption, so index 1 becomes "1".
        /// </summary>
        public override string ToString()
        {
            return BitConverter.ToInt32(memberOption, 0).ToString(CultureInfo.InvariantCulture);
        }

        public string ToString(int tableHandle, int fieldNo)
        {
            if (CFWrapper.Instance.FieldTypeBase(tableHandle, fieldNo) != NavisionFieldType.Option)
            {
                throw new CFrontException(string.Format(Properties.Resources.IncorrectFieldType, NavisionFieldType.Option));
            }

            string valueString = PrivateFieldOption(tableHandle, fieldNo);
            int valueInt = BitConverter.ToInt32(memberOption, 0);
            string[] optionString = valueString.Split(",".ToCharArray());
            // An index at or beyond the number of captions gives an empty string, so index 3 with
            // captions "A,B" returns empty.
            return valueInt < optionString.Length ? optionString[valueInt] : string.Empty;
        }

        public byte[] GetBytes()
        {
            return memberOption;
        }

        private static string PrivateFieldOption(int tableHandle, int fieldNo)
        {
            var byteBuffer = new byte[Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture)];
            // Copies a fixed MaxBinarySize bytes from the pointer returned by FieldOptionStr, then
            // converts them from OEM to ANSI.
            Marshal.Copy(CFWrapper.Instance.FieldOptionStr(tableHandle, fieldNo), byteBuffer, 0, byteBuffer.Length);
            return CFWrapper.Instance.OEM_To_AnsiBuff(byteBuffer);
        }
    }
}
