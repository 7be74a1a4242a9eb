using System;
using System.Globalization;
using System.Runtime.InteropServices;
using GartaDex;
using Telrirex.Data.Properties;


namespace Telrirex.Data.Nav.CFront
{
    /// <summary>
    /// Value wrapper over the native packed decimal. All arithmetic, comparison and text conversion
    /// is handed to CFWrapper, so results follow the native library's precision and rounding, not
    /// System.Decimal's.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    internal readonly struct NavisionDecimal
    {
        /// <summary>
        /// Twelve bytes mirror NavisionStructBCD below: one exponent byte, nine mantissa bytes and
        /// two slack bytes (1 + 9 + 2 = 12), each char marshalled as a single byte. Every wrapper
        /// copies exactly this many bytes between the managed array and native memory, so this
        /// value and the struct layout must change together.
        /// </summary>
        private const int BcdSize = 12;

        /// <summary>
        /// Holds the native BCD image. The readonly modifier only fixes the reference. The bytes
        /// stay unchanged only because every operation works on an unmanaged copy and returns a new
        /// array. In a default instance this is null, and any wrapper call then throws from
        /// Marshal.Copy.
        /// </summary>
        private readonly byte[] memberDecimal;

        /**************************
		 * 	CONSTRUCTOR 
		 *************************/

        public NavisionDecimal(int value) 
        {
            this.memberDecimal = S32_To_BCD(value);
        }

        public NavisionDecimal(double value)
        {
            this.memberDecimal = Double_To_BCD(value);
        }

        public NavisionDecimal(decimal value)
        {
            // The number reaches the native parser as text formatted in the current thread
            // culture, so the decimal separator it sees depends on that culture.
            this.memberDecimal = String_To_BCD(value.ToString(CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Takes the array as is, without copying. It must hold at least BcdSize bytes or the first
        /// wrapper call throws while copying, and bytes beyond the twelfth are ignored.
        /// </summary>
        private NavisionDecimal(byte[] value)
        {
            this.memberDecimal = value;
        }
        /**************************
		 * 	PROPERTIES 
		 *************************/

        public decimal Value
        {
            get
            {
                string strValue = BCD_To_String(this.memberDecimal);
                decimal val;
                // Parsed with the OS culture and NumberStyles.Number, which allows a sign,
                // thousands separators and a decimal point but no exponent. Native text beyond
                // System.Decimal's range or precision fails here.
                if (decimal.TryParse(strValue, NumberStyles.Number, EnvironmentUtility.CurrentOSCulture, out val))
                    return val;

                // A failed parse surfaces as FormatException, not CFrontException, and the message
                // includes the native text.
                throw new FormatException(string.Format("Decimal conversion of value '{0}' failed.", strValue));
            }
        }

        public bool IsZero
        {
            // IsZero and IsNegative count only a native result of exactly 1 as true, while
            // IsPositive accepts any non-zero result.
            get { return BCD_IsZero(this.memberDecimal); }
        }

        public bool IsNegative
        {
            get { return BCD_IsNegative(this.memberDecimal); }
        }

        public bool IsPositive
        {
            get { return BCD_IsPositive(this.memberDecimal); }
        }

        public NavisionFieldType FieldType
        {
            get { return NavisionFieldType.Decimal; }
        }

        /**************************
		 * 	CONVERSION
		 *************************/

        public static implicit operator NavisionDecimal(NavisionValue value)
        {
            // Only Decimal field values convert. Any other field type raises CFrontException
            // naming the expected type.
            if (value.FieldType != NavisionFieldType.Decimal)
                throw new CFrontException(string.Format(Resources.IncorrectFieldType, NavisionFieldType.Decimal));

            // The field bytes become the backing array directly, so they must already be in the
            // native BCD layout.
            return new NavisionDecimal(value.Bytes);
        }

        /**************************
		 * 	METHODS
		 *************************/

        public static NavisionDecimal Abs(NavisionDecimal number)
        {
            return new NavisionDecimal(BCD_Abs(number.memberDecimal));
        }

        public static NavisionDecimal Add(NavisionDecimal x, NavisionDecimal y)
        {
            return new NavisionDecimal(BCD_Add(x.memberDecimal, y.memberDecimal));
        }

        public static NavisionDecimal operator +(NavisionDecimal x, NavisionDecimal y)
        {
            return Add(x, y);
        }

        /// <summary>
        /// Returns the native comparison result unchanged. The operators below count exactly 1 as
        /// greater, exactly -1 as less and 0 as equal, so they depend on the native side returning
        /// only those three values.
        /// </summary>
        public static int Compare(NavisionDecimal x, NavisionDecimal y)
        {
            return BCD_Compare(x.memberDecimal, y.memberDecimal);
        }

        /// <summary>
        /// Equality follows the native numeric comparison rather than comparing the two byte
        /// arrays.
        /// </summary>
        public static bool Equals(NavisionDecimal x, NavisionDecimal y)
        {
            return (BCD_Compare(x.memberDecimal, y.memberDecimal) == 0);
        }

        public static bool operator ==(NavisionDecimal x, NavisionDecimal y)
        {
            return Equals(x, y);
        }

        public static bool GreaterThan(NavisionDecimal x, NavisionDecimal y)
        {
            return (BCD_Compare(x.memberDecimal, y.memberDecimal) == 1);
        }

        public static bool operator >(NavisionDecimal x, NavisionDecimal y)
        {
            return GreaterThan(x, y);
        }

        public static bool GreaterThanOrEqual(NavisionDecimal x, NavisionDecimal y)
        {
            int retVal = BCD_Compare(x.memberDecimal, y.memberDecimal);
            return (retVal == 1 || retVal == 0);
        }

        public static bool operator >=(NavisionDecimal x, NavisionDecimal y)
        {
            return GreaterThanOrEqual(x, y);
        }

        public static bool LessThan(NavisionDecimal x, NavisionDecimal y)
        {
            return (BCD_Compare(x.memberDecimal, y.memberDecimal) == -1);
        }

        public static bool operator <(NavisionDecimal x, NavisionDecimal y)
        {
            return LessThan(x, y);
        }

        public static bool LessThanOrEqual(NavisionDecimal x, NavisionDecimal y)
        {
            int retVal = BCD_Compare(x.memberDecimal, y.memberDecimal);
            return (retVal == -1 || retVal == 0);
        }

        public static bool operator <=(NavisionDecimal x, NavisionDecimal y)
        {
            return LessThanOrEqual(x, y);
        }

        public static bool NotEquals(NavisionDecimal x, NavisionDecimal y)
        {
            return (!(Equals(x, y)));
        }

        public static bool operator !=(NavisionDecimal x, NavisionDecimal y)
        {
            return (!(Equals(x, y)));
        }

        public static NavisionDecimal Divide(NavisionDecimal x, NavisionDecimal y)
        {
            return new NavisionDecimal(BCD_Divide(x.memberDecimal, y.memberDecimal));
        }

        public static NavisionDecimal operator /(NavisionDecimal x, NavisionDecimal y)
        {
            return Divide(x, y);
        }

        public static NavisionDecimal Multiply(NavisionDecimal x, NavisionDecimal y)
        {
            return new NavisionDecimal(BCD_Multiply(x.memberDecimal, y.memberDecimal));
        }

        public static NavisionDecimal operator *(NavisionDecimal x, NavisionDecimal y)
        {
            return Multiply(x, y);
        }

        public static NavisionDecimal Parse(string s)
        {
            // Null or text longer than MaxBinarySize is rejected with CFrontException before it
            // reaches the native parser. The same limit sizes the text buffer in BCD_To_String.
            if (s == null || s.Length > Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture))
                throw new CFrontException(string.Format(Resources.InvalidNavisionString, Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture)));

            return new NavisionDecimal(String_To_BCD(s));
        }

        public static NavisionDecimal Power(NavisionDecimal x, NavisionDecimal powerTo)
        {
            return new NavisionDecimal(BCD_Power(x.memberDecimal, powerTo.memberDecimal));
        }

        public static NavisionDecimal Reverse(NavisionDecimal number)
        {
            return new NavisionDecimal(BCD_Reverse(number.memberDecimal));
        }

        public static NavisionDecimal Round(NavisionDecimal number, int digitsToRound)
        {
            return new NavisionDecimal(BCD_Round(number.memberDecimal, digitsToRound));
        }

        public static NavisionDecimal RoundUnit(NavisionDecimal number, NavisionDecimal unitToRoundWith, int howToRound)
        {
            return new NavisionDecimal(BCD_RoundUnit(number.memberDecimal, unitToRoundWith.memberDecimal, howToRound));
        }

        public static int Sign(NavisionDecimal number)
        {
            return BCD_Sign(number.memberDecimal);
        }

        public static NavisionDecimal Subtract(NavisionDecimal x, NavisionDecimal y)
        {
            return new NavisionDecimal(BCD_Subtract(x.memberDecimal, y.memberDecimal));
        }

        public static NavisionDecimal operator -(NavisionDecimal x, NavisionDecimal y)
        {
            return Subtract(x, y);
        }

        public static NavisionDecimal Truncate(NavisionDecimal number, int digitsToTruncate)
        {
            return new NavisionDecimal(BCD_Truncate(number.memberDecimal, digitsToTruncate));
        }

        public Int32 ToInt32()
        {
            return BCD_To_S32(this.memberDecimal);
        }

        public double ToDouble()
        {
            return (BCD_To_Double(this.memberDecimal));
        }

        /**************************
		 * 	OVERRIDES
		 *************************/

        public override bool Equals(object x)
        {
            // Comparing with null or an object of any other type gives false.
            if (x == null || x.GetType() != typeof(NavisionDecimal))
                return false;

            return Equals(this, (NavisionDecimal) x);
        }

        public bool Equals(NavisionDecimal x)
        {
            return Equals(this, x);
        }

        public override int GetHashCode()
        {
            return BCD_To_Double(this.memberDecimal).GetHashCode();
        }

        public override string ToString()
        {
            return BCD_To_String(this.memberDecimal);
        }

		//The next structure has to be binary compatible with the native struct NAVBCD defined in "navcfex.h"
		[StructLayout(LayoutKind.Sequential)]
		internal  readonly struct NavisionStructBCD
		{
			/// <summary>
			/// Field order and sizes must stay as they are, because StructureToPtr writes this
			/// layout into a buffer of only BcdSize bytes. It has to marshal to exactly 12 bytes
			/// and match the native NAVBCD byte for byte.
			/// </summary>
			[MarshalAs(UnmanagedType.U1)]
			private readonly char exponent;

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
			private readonly char[] mantissa;

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
			private readonly char[] slack;
		}

        /**************************
         * 	METHODS
         *************************/

        public byte[] GetBytes()
        {
            // Returns the backing array itself, not a copy. Writing into it changes this value and
            // every copy of the struct that shares the array.
            return this.memberDecimal;
        }

        /**************************
		 * 	WRAPPER METHODS
		 *************************/

        static private String BCD_To_String(byte[] bcdByteArray)
        {
            //consider as we lock the whole struct as readonly(and we don't support assignment via call), there's no need to pass it by reference (marshaller doesn't know how to reverse readonly!)
            IntPtr ptrNavStructBCD = Marshal.AllocHGlobal(BcdSize);
            try
            {
                // The buffer length is passed as Int16, so MaxBinarySize must stay within short
                // range or Convert.ToInt16 throws OverflowException before the native call.
                var convertedStringBuffer = new byte[Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture)];

                Marshal.Copy(bcdByteArray, 0, ptrNavStructBCD, BcdSize);

                CFWrapper.Instance.BCD_To_String(convertedStringBuffer, Convert.ToInt16(convertedStringBuffer.Length), ptrNavStructBCD);

                // The native side writes OEM code page bytes into the buffer; they are turned into
                // a .NET string here.
                return CFWrapper.Instance.OEM_To_AnsiBuff(convertedStringBuffer);
            }
            finally
            {
                Marshal.FreeHGlobal(ptrNavStructBCD);
            }
        }

        static private byte[] String_To_BCD(string bcdStringValue)
        {
            //consider as we lock the whole struct as readonly(and we don't support assignment via call), there's no need to pass it by reference (marshaller doesn't know how to reverse readonly!)
            NavisionStructBCD navStructBCD = new NavisionStructBCD();

            //Obtain an accurate memory layout
            BCD_Make(ref navStructBCD, 0);

            // CoTaskMem here must be released with FreeCoTaskMem in the finally. The other
            // wrappers use AllocHGlobal and FreeHGlobal, and each allocation must stay paired with
            // its own release.
            IntPtr ptrNavStructBCD = Marshal.AllocCoTaskMem(BcdSize);
            try
            {
                //Now, get a marshaller to memocopy our memory laout
                Marshal.StructureToPtr(navStructBCD, ptrNavStructBCD, false);

                var resultBuffer = new byte[BcdSize];
                // The native parser takes OEM code page bytes, so the string is converted before
                // the call.
                byte[] convertedStringBuffer = CFWrapper.Instance.Ansi_To_OEMBuff(bcdStringValue);
                // Must run after StructureToPtr, so the native parser writes into the layout
                // BCD_Make prepared. The copy below then reads the parsed value back out of the
                // same buffer.
                CFWrapper.Instance.String_To_BCD(ptrNavStructBCD, convertedStringBuffer);
                Marshal.Copy(ptrNavStructBCD, resultBuffer, 0, resultBuffer.Length);

                return resultBuffer;
            }
            finally
            {
                Marshal.FreeCoTaskMem(ptrNavStructBCD);
            }
        }

        static private double BCD_To_Double(byte[] bcdByteArray)
        {
            //consider as we lock the whole struct as readonly(and we don't support assignment via call), there's no need to pass it by reference (marshaller doesn't know how to reverse readonly!)
            IntPtr ptrNavStructBCD = Marshal.AllocHGlobal(BcdSize);
            try
            {
                Marshal.Copy(bcdByteArray, 0, ptrNavStructBCD, BcdSize);

                double retVal = 0;
                // retVal must be initialized because it goes to the native call by ref, which
                // writes the converted number into it.
                CFWrapper.Instance.BCD_To_Double(ref retVal, ptrNavStructBCD);

                return retVal;
            }
            finally
            {
                Marshal.FreeHGlobal(ptrNavStructBCD);
            }
        }

        static private byte[] Double_To_BCD(double bcdDoubleValue)
        {
            //consider as we lock the whole struct as readonly(and we don't support assignment via call), there's no need to pass it by reference (marshaller doesn't know how to reverse readonly!)
            NavisionStructBCD navStructBCD = new NavisionStructBCD();

            //Obtain an accurate memory layout
            BCD_Make(ref navStructBCD, 0);

            IntPtr ptrNavStructBCD = Marshal.AllocCoTaskMem(BcdSize);
            try
            {
                var resultBuffer = new byte[BcdSize];

                //Now, get a marshaller to memocopy our memory laout
                Marshal.StructureToPtr(navStructBCD, ptrNavStructBCD, false);
                // Native conversion writes into the buffer that StructureToPtr filled from the
                // BCD_Make layout, and the result is then copied back out.
                CFWrapper.Instance.Double_To_BCD(ptrNavStructBCD, bcdDoubleValue);
                Marshal.Copy(ptrNavStructBCD, resultBuffer, 0, resultBuffer.Length);

                return resultBuffer;
            }
            finally
            {
                Marshal.FreeCoTaskMem(ptrNavStructBCD);
            }
        }

        static private int BCD_To_S32(byte[] bcdByteArray)
        {
            //consider as we lock the whole struct as readonly(and we don't support assignment via call), there's no need to pass it by reference (marshaller doesn't know how to reverse readonly!)
            IntPtr ptrNavStructBCD = Marshal.AllocHGlobal(BcdSize);
            try
            {
                Marshal.Copy(bcdByteArray, 0, ptrNavStructBCD, BcdSize);

                return CFWrapper.Instance.BCD_To_S32(ptrNavStructBCD);
            }
            finally
            {
                Marshal.FreeHGlobal(ptrNavStructBCD);
            }
        }

        static private byte[] S32_To_BCD(int bcdIntegerValue)
        {
            //consider as we lock the whole struct as readonly(and we don't support assignment via call), there's no need to pass it by reference (marshaller doesn't know how to reverse readonly!)
            NavisionStructBCD navStructBCD = new NavisionStructBCD();

            //Obtain an accurate memory layout
            BCD_Make(ref navStructBCD, 0);

            IntPtr ptrNavStructBCD = Marshal.AllocCoTaskMem(BcdSize);
            try
            {
                var resultBuffer = new byte[BcdSize];

                //Now, get a marshaller to memocopy our memory laout
                Marshal.StructureToPtr(navStructBCD, ptrNavStructBCD, false);
                // Native conversion writes into the buffer that StructureToPtr filled from the
                // BCD_Make layout, and the result is then copied back out.
                CFWrapper.Instance.S32_To_BCD(ptrNavStructBCD, bcdIntegerValue);
                Marshal.Copy(ptrNavStructBCD, resultBuffer, 0, resultBuffer.Length);

                return resultBuffer;
            }
            finally
            {
                Marshal.FreeCoTaskMem(ptrNavStructBCD);
            }
        }

        static private bool BCD_IsZero(byte[] bcdByteArray)
        {
            //consider as we lock the whole struct as readonly(and we don't support assignment via call), there's no need to pass it by reference (marshaller doesn't know how to reverse readonly!)
            IntPtr ptrNavStructBCD = Marshal.AllocHGlobal(BcdSize);
            try
            {
                Marshal.Copy(bcdByteArray, 0, ptrNavStructBCD, BcdSize);

                return (CFWrapper.Instance.BCD_IsZero(ptrNavStructBCD) == 1);
            }
            finally
            {
                Marshal.FreeHGlobal(ptrNavStructBCD);
            }
        }

        static private bool BCD_IsNegative(byte[] bcdByteArray)
        {
            //consider as we lock the whole struct as readonly(and we don't support assignment via call), there's no need to pass it by reference (marshaller doesn't know how to reverse readonly!)
            IntPtr ptrNavStructBCD = Marshal.AllocHGlobal(BcdSize);
            try
            {
                Marshal.Copy(bcdByteArray, 0, ptrNavStructBCD, BcdSize);

                return (CFWrapper.Instance.BCD_IsNegative(ptrNavStructBCD) == 1);
            }
            finally
            {
                Marshal.FreeHGlobal(ptrNavStructBCD);
            }
        }

        static private bool BCD_IsPositive(byte[] bcdByteArray)
        {
            //consider as we lock the whole struct as readonly(and we don't support assignment via call), there's no need to pass it by reference (marshaller doesn't know how to reverse readonly!)
            IntPtr ptrNavStructBCD = Marshal.AllocHGlobal(BcdSize);
            try
            {
                Marshal.Copy(bcdByteArray, 0, ptrNavStructBCD, BcdSize);

                return (CFWrapper.Instance.BCD_IsPositive(ptrNavStructBCD) != 0);
            }
            finally
            {
                Marshal.FreeHGlobal(ptrNavStructBCD);
            }
        }

        static private byte[] BCD_Divide(byte[] bcdByteArrayDestination, byte[] bcdByteArraySource)
        {
            //consider as we lock the whole struct as readonly(and we don't support assignment via call), there's no need to pass it by reference (marshaller doesn't know how to reverse readonly!)
            IntPtr ptrNavStructBCDDestination = Marshal.AllocHGlobal(BcdSize);
            IntPtr ptrNavStructBCDSource = Marshal.AllocHGlobal(BcdSize);
            try
            {
                var returnValue = new byte[BcdSize];
                
                Marshal.Copy(bcdByteArrayDestination, 0, ptrNavStructBCDDestination, BcdSize);
                Marshal.Copy(bcdByteArraySource, 0, ptrNavStructBCDSource, BcdSize);
                // The first operand is named destination, but both are copies, so neither managed
                // array changes. The 12 result bytes are read from the returned pointer while both
                // inputs are still allocated, before the finally frees them.
                Marshal.Copy(CFWrapper.Instance.BCD_Divide(ptrNavStructBCDDestination, ptrNavStructBCDSource), returnValue, 0, returnValue.Length);

                return returnValue;
            }
            finally
            {
                Marshal.FreeHGlobal(ptrNavStructBCDDestination);
                Marshal.FreeHGlobal(ptrNavStructBCDSource);
            }
        }

        static private byte[] BCD_Multiply(byte[] bcdByteArrayDestination, byte[] bcdByteArraySource)
        {
            //consider as we lock the whole struct as readonly(and we don't support assignment via call), there's no need to pass it by reference (marshaller doesn't know how to reverse readonly!)
            IntPtr ptrNavStructBCDDestination = Marshal.AllocHGlobal(BcdSize);
            IntPtr ptrNavStructBCDSource = Marshal.AllocHGlobal(BcdSize);
            try
            {
                var returnValue = new byte[BcdSize];

                Marshal.Copy(bcdByteArrayDestination, 0, ptrNavStructBCDDestination, BcdSize);
                Marshal.Copy(bcdByteArraySource, 0, ptrNavStructBCDSource, BcdSize);
                // Same pattern as BCD_Divide: the result comes from the returned pointer, copied
                // before the inputs are freed.
                Marshal.Copy(CFWrapper.Instance.BCD_Multiply(ptrNavStructBCDDestination, ptrNavStructBCDSource), returnValue, 0, returnValue.Length);

                return returnValue;
            }
            finally
            {
                Marshal.FreeHGlobal(ptrNavStructBCDDestination);
                Marshal.FreeHGlobal(ptrNavStructBCDSource);
            }
        }

        static private byte[] BCD_Add(byte[] bcdByteArrayDestination, byte[] bcdByteArraySource)
        {
            //consider as we lock the whole struct as readonly(and we don't support assignment via call), there's no need to pass it by reference (marshaller doesn't know how to reverse readonly!)
            IntPtr ptrNavStructBCDDestination = Marshal.AllocHGlobal(BcdSize);
            IntPtr ptrNavStructBCDSource = Marshal.AllocHGlobal(BcdSize);
            try
            {
                var returnValue = new byte[BcdSize];

                Marshal.Copy(bcdByteArrayDestination, 0, ptrNavStructBCDDestination, BcdSize);
                Marshal.Copy(bcdByteArraySource, 0, ptrNavStructBCDSource, BcdSize);
                // Same pattern as BCD_Divide: the result comes from the returned pointer, copied
                // before the inputs are freed.
                Marshal.Copy(CFWrapper.Instance.BCD_Add(ptrNavStructBCDDestination, ptrNavStructBCDSource), returnValue, 0, returnValue.Length);

                return returnValue;
            }
            finally
            {
                Marshal.FreeHGlobal(ptrNavStructBCDDestination);
                Marshal.FreeHGlobal(ptrNavStructBCDSource);
            }
        }

        static private byte[] BCD_Subtract(byte[] bcdByteArrayDestination, byte[] bcdByteArraySource)
        {
            //consider as we lock the whole struct as readonly(and we don't support assignment via call), there's no need to pass it by reference (marshaller doesn't know how to reverse readonly!)
            IntPtr ptrNavStructBCDDestination = Marshal.AllocHGlobal(BcdSize);
            IntPtr ptrNavStructBCDSource = Marshal.AllocHGlobal(BcdSize);
            try
            {
                var returnValue = new byte[BcdSize];

                Marshal.Copy(bcdByteArrayDestination, 0, ptrNavStructBCDDestination, BcdSize);
                Marshal.Copy(bcdByteArraySource, 0, ptrNavStructBCDSource, BcdSize);
                // Same pattern as BCD_Divide: the result comes from the returned pointer, copied
                // before the inputs are freed.
                Marshal.Copy(CFWrapper.Instance.BCD_Subtract(ptrNavStructBCDDestination, ptrNavStructBCDSource), returnValue, 0, returnValue.Length);

                return returnValue;
            }
            finally
            {
                Marshal.FreeHGlobal(ptrNavStructBCDDestination);
                Marshal.FreeHGlobal(ptrNavStructBCDSource);
            }
        }

        static private byte[] BCD_Abs(byte[] bcdByteArray)
        {
            //consider as we lock the whole struct as readonly(and we don't support assignment via call), there's no need to pass it by reference (marshaller doesn't know how to reverse readonly!)
            IntPtr ptrNavStructBCD = Marshal.AllocHGlobal(BcdSize);
            try
            {
                var returnValue = new byte[BcdSize];

                Marshal.Copy(bcdByteArray, 0, ptrNavStructBCD, BcdSize);
                // Abs works in place on the unmanaged copy. That is why the result is read back
                // from the same pointer, and the caller's array stays untouched.
                CFWrapper.Instance.BCD_Abs(ptrNavStructBCD);
                Marshal.Copy(ptrNavStructBCD, returnValue, 0, returnValue.Length);

                return returnValue;
            }
            finally
            {
                Marshal.FreeHGlobal(ptrNavStructBCD);
            }
        }

        static private byte[] BCD_Reverse(byte[] bcdByteArray)
        {
            //consider as we lock the whole struct as readonly(and we don't support assignment via call), there's no need to pass it by reference (marshaller doesn't know how to reverse readonly!)
            IntPtr ptrNavStructBCD = Marshal.AllocHGlobal(BcdSize);
            try
            {
                var returnValue = new byte[BcdSize];

                Marshal.Copy(bcdByteArray, 0, ptrNavStructBCD, BcdSize);
                // Works in place on the unmanaged copy, and the result is read back from the same
                // pointer.
                CFWrapper.Instance.BCD_Reverse(ptrNavStructBCD);
                Marshal.Copy(ptrNavStructBCD, returnValue, 0, returnValue.Length);

                return returnValue;
            }
            finally
            {
                Marshal.FreeHGlobal(ptrNavStructBCD);
            }
        }

        static private byte[] BCD_Power(byte[] bcdByteArrayDestination, byte[] bcdByteArraySource)
        {
            //consider as we lock the whole struct as readonly(and we don't support assignment via call), there's no need to pass it by reference (marshaller doesn't know how to reverse readonly!)
            IntPtr ptrNavStructBCDDestination = Marshal.AllocHGlobal(BcdSize);
            IntPtr ptrNavStructBCDSource = Marshal.AllocHGlobal(BcdSize);
            try
            {
                var returnValue = new byte[BcdSize];

                Marshal.Copy(bcdByteArrayDestination, 0, ptrNavStructBCDDestination, BcdSize);
                Marshal.Copy(bcdByteArraySource, 0, ptrNavStructBCDSource, BcdSize);
                // Same pattern as BCD_Divide. The second operand is the exponent.
                Marshal.Copy(CFWrapper.Instance.BCD_Power(ptrNavStructBCDDestination, ptrNavStructBCDSource), returnValue, 0, returnValue.Length);

                return returnValue;
            }
            finally
            {
                Marshal.FreeHGlobal(ptrNavStructBCDDestination);
                Marshal.FreeHGlobal(ptrNavStructBCDSource);
            }
        }

        static private int BCD_Sign(byte[] bcdByteArray)
        {
            //consider as we lock the whole struct as readonly(and we don't support assignment via call), there's no need to pass it by reference (marshaller doesn't know how to reverse readonly!)
            IntPtr ptrNavStructBCD = Marshal.AllocHGlobal(BcdSize);
            try
            {
                Marshal.Copy(bcdByteArray, 0, ptrNavStructBCD, BcdSize);

                return CFWrapper.Instance.BCD_Sign(ptrNavStructBCD);
            }
            finally
            {
                Marshal.FreeHGlobal(ptrNavStructBCD);
            }
        }

        static private int BCD_Compare(byte[] bcdByteArrayLeft, byte[] bcdByteArrayRight)
        {
            //consider as we lock the whole struct as readonly(and we don't support assignment via call), there's no need to pass it by reference (marshaller doesn't know how to reverse readonly!)
            IntPtr ptrNavStructBCDLeft = Marshal.AllocHGlobal(BcdSize);
            IntPtr ptrNavStructBCDRight = Marshal.AllocHGlobal(BcdSize);
            try
            {
                Marshal.Copy(bcdByteArrayLeft, 0, ptrNavStructBCDLeft, BcdSize);
                Marshal.Copy(bcdByteArrayRight, 0, ptrNavStructBCDRight, BcdSize);

                return CFWrapper.Instance.BCD_Compare(ptrNavStructBCDLeft, ptrNavStructBCDRight);
            }
            finally
            {
                Marshal.FreeHGlobal(ptrNavStructBCDLeft);
                Marshal.FreeHGlobal(ptrNavStructBCDRight);
            }
        }

        static private byte[] BCD_Truncate(byte[] bcdByteArray, int truncateToDigits)
        {
            //consider as we lock the whole struct as readonly(and we don't support assignment via call), there's no need to pass it by reference (marshaller doesn't know how to reverse readonly!)
            IntPtr ptrNavStructBCD = Marshal.AllocHGlobal(BcdSize);
            try
            {
                var returnValue = new byte[BcdSize];

                Marshal.Copy(bcdByteArray, 0, ptrNavStructBCD, BcdSize);
                // Truncates in place on the unmanaged copy. The digit count goes to the native
                // call unchecked.
                CFWrapper.Instance.BCD_Truncate(ptrNavStructBCD, truncateToDigits);
                Marshal.Copy(ptrNavStructBCD, returnValue, 0, returnValue.Length);

                return returnValue;
            }
            finally
            {
                Marshal.FreeHGlobal(ptrNavStructBCD);
            }
        }

        static private byte[] BCD_Round(byte[] bcdByteArray, int roundToDigits)
        {
            //consider as we lock the whole struct as readonly(and we don't support assignment via call), there's no need to pass it by reference (marshaller doesn't know how to reverse readonly!)
            IntPtr ptrNavStructBCD = Marshal.AllocHGlobal(BcdSize);
            try
            {
                var returnValue = new byte[BcdSize];

                Marshal.Copy(bcdByteArray, 0, ptrNavStructBCD, BcdSize);
                // Rounds in place on the unmanaged copy. The digit count goes to the native call
                // unchecked.
                CFWrapper.Instance.BCD_Round(ptrNavStructBCD, roundToDigits);
                Marshal.Copy(ptrNavStructBCD, returnValue, 0, returnValue.Length);

                return returnValue;
            }
            finally
            {
                Marshal.FreeHGlobal(ptrNavStructBCD);
            }
        }

        static private byte[] BCD_RoundUnit(byte[] bcdByteArray, byte[] roundUnitByteArray, int howToRound)
        {
            //consider as we lock the whole struct as readonly(and we don't support assignment via call), there's no need to pass it by reference (marshaller doesn't know how to reverse readonly!)
            IntPtr ptrNavStructBCD = Marshal.AllocHGlobal(BcdSize);
            IntPtr ptrNavStructRoundUnitBCD = Marshal.AllocHGlobal(BcdSize);
            try
            {
                var returnValue = new byte[BcdSize];

                Marshal.Copy(bcdByteArray, 0, ptrNavStructBCD, BcdSize);
                Marshal.Copy(roundUnitByteArray, 0, ptrNavStructRoundUnitBCD, BcdSize);
                // Only the first buffer is changed in place and read back. The rounding unit
                // buffer is input only, and howToRound is interpreted by the native library.
                CFWrapper.Instance.BCD_RoundUnit(ptrNavStructBCD, ptrNavStructRoundUnitBCD, howToRound);
                Marshal.Copy(ptrNavStructBCD, returnValue, 0, returnValue.Length);

                return returnValue;
            }
            finally
            {
                Marshal.FreeHGlobal(ptrNavStructBCD);
                Marshal.FreeHGlobal(ptrNavStructRoundUnitBCD);
            }
        }

        static private void BCD_Make(ref NavisionStructBCD bcdPointer, int kind)
        {
            // Lets the native side fill the struct through ref with kind 0. The string, double and
            // integer conversions use this as their starting layout.
            CFWrapper.Instance.BCD_Make(ref bcdPointer, kind);
        }
    }
}
