// Stands in for the wrapper around the NAV C/FRONT native client library (CFRONT.DLL /
// CFRONTSQL.DLL), a Windows-only host component that is not part of this source. The settings and
// the managed byte comparison are real; every call into the library reports that it is missing.
using System;
using System.Collections;
using System.Globalization;
using Telrirex.Data.Properties;

namespace Telrirex.Data.Nav.CFront
{
	/// <summary>
	/// Holds process-wide settings as static properties plus one managed byte comparison; the
	/// Instance property and every library-call member throw a CFrontException built by
	/// NotAvailable instead of doing work.
	/// </summary>
	internal class CFWrapper : IDisposable
	{
		/// <summary>
		/// Static, like the three settings below, so one value applies to every caller in the
		/// process.
		/// </summary>
		public static NavisionDriverType DriverType { get; set; }

		public static string CFrontDirectory { get; set; }

		public static string NavisionPath { get; set; }

		public static bool HideErrors { get; set; }

		/// <summary>
		/// The C/FRONT library cannot be loaded on this host, so asking for the wrapper fails.
		/// </summary>
		public static CFWrapper Instance => throw NotAvailable();

		/// <summary>
		/// The constructor is private, so code outside the class cannot create an instance, and
		/// Instance, the only public way to ask for one, throws.
		/// </summary>
		private CFWrapper()
		{
		}

		/// <summary>
		/// True when both arrays hold the same bytes; two nulls are equal.
		/// </summary>
		public static bool CheckByteArray(byte[] x, byte[] y)
		{
			// If either array is null, the result is true only when both are: null with null gives
			// true, and null with {1} gives false.
			if (x == null || y == null)
			{
				return x == y;
			}

			// Different lengths return false before any byte is compared.
			if (x.Length != y.Length)
			{
				return false;
			}

			// Stops at the first difference: {1,2,3} against {1,5,3} returns false at index 1
			// without reading index 2.
			for (int i = 0; i < x.Length; i++)
			{
				if (x[i] != y[i])
				{
					return false;
				}
			}

			// Also reached for two empty arrays, which count as equal.
			return true;
		}

		private static CFrontException NotAvailable()
		{
			// A new exception is built on each call by formatting Resources.InitFailed with the
			// current culture and this message as its argument.
			return new CFrontException(string.Format(CultureInfo.CurrentCulture, Resources.InitFailed, "The C/FRONT client library is not available on this host."));
		}

		/// <summary>
		/// Nothing is held, so disposal has no work to do, but it still lets the class be used in a
		/// using block.
		/// </summary>
		public void Dispose()
		{
		}

		#region Library calls

		/// <summary>
		/// This member, like every member from here to the end, throws on each access instead of
		/// returning a value, and no argument is checked or touched first.
		/// </summary>
		public IDictionary CollectionOfCompanies => throw NotAvailable();
		/// <summary>
		/// The text conversion members take buffers and sizes but never read or fill them before
		/// throwing.
		/// </summary>
		public byte[] Ansi_To_OEMBuff(string value) => throw NotAvailable();
		public string OEM_To_AnsiBuff(byte[] value) => throw NotAvailable();
		/// <summary>
		/// IntPtr parameters are never dereferenced, because the throw comes before any memory at
		/// the pointer is read or written.
		/// </summary>
		public void String_To_Alpha(IntPtr alpha, short size, byte[] value) => throw NotAvailable();
		public void Alpha_To_String(byte[] value, short size, IntPtr alpha) => throw NotAvailable();
		public void String_2_S64(IntPtr bigInteger, byte[] value) => throw NotAvailable();
		public void S64_To_String(byte[] value, short size, IntPtr bigInteger) => throw NotAvailable();
		public void S32_To_S64(IntPtr bigInteger, int value) => throw NotAvailable();
		public void S32_2_S64(IntPtr bigInteger, int value) => throw NotAvailable();
		public void S64_To_S32(IntPtr integer, IntPtr bigInteger) => throw NotAvailable();
		public void BCD_To_String(byte[] value, short size, IntPtr bcd) => throw NotAvailable();
		public void String_To_BCD(IntPtr bcd, byte[] value) => throw NotAvailable();
		/// <summary>
		/// The ref value stays as the caller passed it, because the throw comes first.
		/// </summary>
		public void BCD_To_Double(ref double value, IntPtr bcd) => throw NotAvailable();
		public void Double_To_BCD(IntPtr bcd, double value) => throw NotAvailable();
		public int BCD_To_S32(IntPtr bcd) => throw NotAvailable();
		public void S32_To_BCD(IntPtr bcd, int value) => throw NotAvailable();
		public uint BCD_IsZero(IntPtr bcd) => throw NotAvailable();
		public uint BCD_IsNegative(IntPtr bcd) => throw NotAvailable();
		public uint BCD_IsPositive(IntPtr bcd) => throw NotAvailable();
		public IntPtr BCD_Divide(IntPtr destination, IntPtr source) => throw NotAvailable();
		public IntPtr BCD_Multiply(IntPtr destination, IntPtr source) => throw NotAvailable();
		public IntPtr BCD_Add(IntPtr destination, IntPtr source) => throw NotAvailable();
		public IntPtr BCD_Subtract(IntPtr destination, IntPtr source) => throw NotAvailable();
		public IntPtr BCD_Power(IntPtr destination, IntPtr power) => throw NotAvailable();
		public void BCD_Abs(IntPtr bcd) => throw NotAvailable();
		public void BCD_Reverse(IntPtr bcd) => throw NotAvailable();
		public int BCD_Sign(IntPtr bcd) => throw NotAvailable();
		/// <summary>
		/// The comparison and sign members never yield an ordering value; a caller gets the
		/// exception instead.
		/// </summary>
		public int BCD_Compare(IntPtr left, IntPtr right) => throw NotAvailable();
		public void BCD_Truncate(IntPtr bcd, int digits) => throw NotAvailable();
		public void BCD_Round(IntPtr bcd, int digits) => throw NotAvailable();
		public void BCD_RoundUnit(IntPtr bcd, IntPtr unit, int howToRound) => throw NotAvailable();
		/// <summary>
		/// BCD_Make leaves the ref struct unchanged for the same reason.
		/// </summary>
		public void BCD_Make(ref NavisionDecimal.NavisionStructBCD bcd, int kind) => throw NotAvailable();
		public NavisionFieldType FieldTypeBase(int tableHandle, int fieldNo) => throw NotAvailable();
		public IntPtr FieldOptionStr(int tableHandle, int fieldNo) => throw NotAvailable();
		public void String_2_TableFilter(IntPtr tableFilter, byte[] value) => throw NotAvailable();
		public void TableFilter_2_String(byte[] value, short size, IntPtr tableFilter) => throw NotAvailable();
		public void String_To_Duration(IntPtr duration, byte[] value) => throw NotAvailable();
		public void Duration_To_String(byte[] value, short size, IntPtr duration) => throw NotAvailable();
		public void String_To_GUID(IntPtr guid, string value) => throw NotAvailable();
		public void GUID_To_String(byte[] value, short size, IntPtr guid) => throw NotAvailable();
		public void HMST_2_Time(IntPtr time, int hour, int minute, int second, int thousandths) => throw NotAvailable();
		public void Time_2_HMST(IntPtr hour, IntPtr minute, IntPtr second, IntPtr thousandths, uint time) => throw NotAvailable();
		public void String_2_Time(IntPtr time, byte[] value) => throw NotAvailable();
		public void Time_2_String(byte[] value, short size, uint time) => throw NotAvailable();
		public void String_2_RecordID(IntPtr recordId, byte[] value) => throw NotAvailable();
		public void RecordID_2_String(byte[] value, short size, IntPtr recordId) => throw NotAvailable();
		/// <summary>
		/// The connection members throw before any server, database or credential argument is used,
		/// so no connection state changes.
		/// </summary>
		public void ConnectServerAndOpenDatabase(string serverName, NavisionNetType netType, string database, int cacheSize, bool commitCache, bool windowsAuthentication, string userId, string password) => throw NotAvailable();
		public void CloseCompany() => throw NotAvailable();
		public void CloseDatabase() => throw NotAvailable();
		public void DisconnectServer() => throw NotAvailable();
		public void OpenCompany(string company) => throw NotAvailable();
		public void SetFilter(int tableHandle, int fieldNo, string filter) => throw NotAvailable();
		public string GetView(int tableHandle, bool useFieldNames) => throw NotAvailable();
		public void SetView(int tableHandle, string view) => throw NotAvailable();
		public int RecordCount(int tableHandle) => throw NotAvailable();
		public NavisionValue GetFieldData(int tableHandle, int recordHandle, int fieldNo) => throw NotAvailable();
		public void SetFieldData(int tableHandle, int recordHandle, int fieldNo, NavisionFieldType fieldType, byte[] data) => throw NotAvailable();
		public string FieldToString(int tableHandle, int recordHandle, int fieldNo) => throw NotAvailable();
		public string FieldOption(int tableHandle, int fieldNo) => throw NotAvailable();
		public NavisionFieldType FieldType(int tableHandle, int fieldNo) => throw NotAvailable();
		public void CalcFields(int tableHandle, int recordHandle, int[] fields) => throw NotAvailable();
		public void CalcSums(int tableHandle, int recordHandle, int[] fields) => throw NotAvailable();
		/// <summary>
		/// The table and record members such as OpenTable and AllocRecord never hand out a handle,
		/// so no later call receives a valid handle from this class.
		/// </summary>
		public int OpenTable(int tableNo) => throw NotAvailable();
		public int OpenTemporaryTable(int tableNo) => throw NotAvailable();
		public void CloseTable(int tableHandle) => throw NotAvailable();
		public int[] KeySumFields(int tableHandle, int[] key) => throw NotAvailable();
		public int[] NextKey(int tableHandle, int[] key) => throw NotAvailable();
		public int[] GetCurrentKey(int tableHandle) => throw NotAvailable();
		public void SetCurrentKey(int tableHandle, int[] key) => throw NotAvailable();
		public int AllocRecord(int tableHandle) => throw NotAvailable();
		public void CopyRecord(int tableHandle, int destination, int source) => throw NotAvailable();
		public void FreeRecord(int recordHandle) => throw NotAvailable();
		public void InitRecord(int tableHandle, int recordHandle) => throw NotAvailable();
		public void InsertRecord(int tableHandle, int recordHandle) => throw NotAvailable();
		public void Allow(NavisionAllowedError error) => throw NotAvailable();
		/// <summary>
		/// The Find members never return true or false, so a caller that loops on them gets the
		/// exception on the first call.
		/// </summary>
		public bool FindSet(int tableHandle, int recordHandle, bool forUpdate, bool updateKey) => throw NotAvailable();
		public bool FindRecord(int tableHandle, int recordHandle, string searchMethod) => throw NotAvailable();
		public bool FindFirstRecord(int tableHandle, int recordHandle) => throw NotAvailable();
		public short NextRecord(int tableHandle, int recordHandle, short step) => throw NotAvailable();
		public void Date_2_YMD(IntPtr year, IntPtr month, IntPtr day, IntPtr closing, uint date) => throw NotAvailable();
		public void String_2_Date(IntPtr date, byte[] value) => throw NotAvailable();
		public void DateFormula_2_String(byte[] value, short size, IntPtr dateFormula) => throw NotAvailable();
		public void String_2_DateFormula(byte[] dateFormula, short size, byte[] value) => throw NotAvailable();
		public void Datetime_2_YMDHMST(IntPtr year, IntPtr month, IntPtr day, IntPtr hour, IntPtr minute, IntPtr second, IntPtr thousandths, IntPtr dateTime) => throw NotAvailable();
		/// <summary>
		/// The last member behaves like the rest and throws the CFrontException built by
		/// NotAvailable.
		/// </summary>
		public void String_2_Datetime(IntPtr dateTime, byte[] value) => throw NotAvailable();

		#endregion
	}
}
