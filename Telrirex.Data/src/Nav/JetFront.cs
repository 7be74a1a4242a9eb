/*
 * Wraps a CFWrapper with connection, company, table, key, record and field operations. Each
 * operation forwards to the wrapper, and any CFrontException becomes a specific Nav* exception or
 * a JetFrontException through HandleCFrontException. The constructor checks the library directory
 * and sets the wrapper's static DriverType and directory, so only the matching Open*Connection
 * method works; a company must then be opened before GetDimCodes. Tables and records travel as
 * integer handles from OpenTable/OpenTemporaryTable and OpenRecord/CopyRecord, and callers release
 * them with CloseTable and FreeRecord. After Dispose, every call that goes through the CF property
 * throws ObjectDisposedException.
 */
using System;
using Telrirex.Data.Nav.CFront;
using GartaDex;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections;

namespace Telrirex.Data.Nav
{
	[Obfuscation(Exclude = true, ApplyToMembers = false)]
	internal class JetFront : MarshalByRefObject, IDisposable, IJetFront
	{
		/// <summary>
		/// Used as the object name in the ObjectDisposedException thrown by the CF property.
		/// </summary>
		public const String FriendlyName = "JetFront";
		/// <summary>
		/// CFrontDirectoryIsValid requires this file and SqlDllName in the directory, and Version
		/// reads its file version from this file.
		/// </summary>
		public const String NativeDllName = "CFRONT.DLL";
		public const String SqlDllName = "CFRONTSQL.DLL";

		/// <summary>
		/// LicensedForCFront looks for this file in the client directory passed to SetNavisionPath.
		/// </summary>
		private const String LicenseName = "fin.flf";

		/// <summary>
		/// Set once in the constructor and read only through CF, except in Dispose, which must
		/// reach it even after Disposed is set.
		/// </summary>
		private readonly CFWrapper myCF;

		private String myVersion;

		/// <summary>
		/// Reads the FileVersion of CFRONT.DLL in the validated directory on first use and caches
		/// it. When the file reports a null or empty version, nothing is cached and the file is
		/// read again on each get.
		/// </summary>
		public String Version
		{
			get
			{
				if (String.IsNullOrEmpty(myVersion))
				{
					System.Diagnostics.FileVersionInfo version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Path.Combine(CFrontDirectory, NativeDllName));
					myVersion = version.FileVersion;
				}
				return myVersion;
			}
		}

		/// <summary>
		/// Set by OpenCompany and cleared to empty by CloseCompany and CloseDatabase; GetDimCodes
		/// uses it both as a precondition and as its cache key.
		/// </summary>
		public String CurrentCompany { get; private set; }

		/// <summary>
		/// Goes straight to the static CFWrapper.HideErrors, so setting it on one JetFront affects
		/// every instance in the process.
		/// </summary>
		public Boolean HideErrors
		{
			get { return CFWrapper.HideErrors; }
			set { CFWrapper.HideErrors = value; }
		}

		private String CFrontDirectory { get; }

		/// <summary>
		/// Every wrapper call in this class goes through here, so any method used after Dispose
		/// fails with ObjectDisposedException instead of touching the released wrapper.
		/// </summary>
		private CFWrapper CF
		{
			get
			{
				if (!Disposed)
				{
					return myCF;
				}
				else
				{
					throw new ObjectDisposedException(FriendlyName);
				}
			}
		}

		private Boolean Disposed { get; set; }

		/// <summary>
		/// Dimension codes per company name, filled by GetDimCodes on the first successful read for
		/// that company.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<String, System.Collections.Generic.KeyValuePair<String, String>[]> myDimCodes = new System.Collections.Generic.Dictionary<String, System.Collections.Generic.KeyValuePair<String, String>[]>();

		/// <summary>
		/// DriverType and CFrontDirectory are static settings on CFWrapper, so they are assigned
		/// before Instance is read and are shared by every JetFront. Because HandleCFrontException
		/// always throws, a failing setup makes the constructor throw rather than leaving myCF
		/// null.
		/// </summary>
		public JetFront(String cfrontDirectory, NavisionDriverType driverType)
		{
			if (!CFrontDirectoryIsValid(cfrontDirectory))
			{
				throw new ArgumentException(String.Format("The directory {0} does not exist or does not contain the required C/Front libraries.", cfrontDirectory));
			}

			try
			{
				CFWrapper.DriverType = driverType;
				CFWrapper.CFrontDirectory = cfrontDirectory;
				this.CFrontDirectory = cfrontDirectory;
				myCF = CFWrapper.Instance;
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}
		}

		/// <summary>
		/// Returns false for a missing directory or when either DLL is absent, and throws only for
		/// a null argument.
		/// </summary>
		public static Boolean CFrontDirectoryIsValid(String cfrontDirectory)
		{ if (cfrontDirectory == null)
			{
				throw new ArgumentNullException(nameof(cfrontDirectory));
			}
			if (Directory.Exists(cfrontDirectory))
			{
				return File.Exists(Path.Combine(cfrontDirectory, NativeDllName)) && File.Exists(Path.Combine(cfrontDirectory, SqlDllName));
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Works only with the Native driver; it passes an empty database name so the server's
		/// database is used, whereas OpenLocalConnection passes an empty server name and a database
		/// instead.
		/// </summary>
		public void OpenNativeConnection(String serverName, NavisionNetType netType, Int32 cacheSize, Boolean commitCache, Boolean windowsAuthentication, String userId, String password)
		{
			if (CFWrapper.DriverType != NavisionDriverType.Native)
			{
				throw new InvalidOperationException("A native server connection cannot be opened when the driver type is set to Sql.");
			}
			try
			{
				// The error is thrown outside the try block, so it is not routed through
				// HandleCFrontException.
				CF.ConnectServerAndOpenDatabase(serverName, netType, String.Empty, cacheSize, commitCache, windowsAuthentication, userId, password);
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}
		}

		public void OpenLocalConnection(String database, NavisionNetType netType, Int32 cacheSize, Boolean commitCache, Boolean windowsAuthentication, String userId, String password)
		{
			if (CFWrapper.DriverType != NavisionDriverType.Native)
			{
				throw new InvalidOperationException("A local connection cannot be opened when the driver type is set to Sql.");
			}
			try
			{
				CF.ConnectServerAndOpenDatabase(String.Empty, netType, database, cacheSize, commitCache, windowsAuthentication, userId, password);
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}
		}

		/// <summary>
		/// The reverse of the native checks: it requires the Sql driver type and passes both the
		/// server and database names.
		/// </summary>
		public void OpenSqlConnection(String serverName, String database, NavisionNetType netType, Int32 cacheSize, Boolean commitCache, Boolean windowsAuthentication, String userId, String password)
		{
			if (CFWrapper.DriverType == NavisionDriverType.Sql)
			{
				try
				{
					CF.ConnectServerAndOpenDatabase(serverName, netType, database, cacheSize, commitCache, windowsAuthentication, userId, password);
				}
				catch (CFrontException ex)
				{
					HandleCFrontException(ex);
				}
			}
			else
			{
				throw new InvalidOperationException("A sql server connection cannot be opened when the driver type is set to Native.");
			}
		}

		/// <summary>
		/// Closes in order: company, then database, then the server connection, and clears
		/// CurrentCompany on the way. Wrapper errors are swallowed so the close can be called on a
		/// half-open connection. Calling it after Dispose still throws ObjectDisposedException from
		/// the CF getter.
		/// </summary>
		public void CloseDatabase()
		{
			try
			{
				if (CF != null)
				{
					CF.CloseCompany();
					CurrentCompany = String.Empty;
					CF.CloseDatabase();
					CF.DisconnectServer();
				}
			}
			catch (CFrontException) { }
		}

		public void OpenCompany(String company)
		{
			try
			{
				CF.OpenCompany(company);
				// Updated only after the wrapper call returns, so a failed open leaves the
				// previous company recorded.
				CurrentCompany = company;
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}
		}

		public void CloseCompany()
		{
			try
			{
				CF.CloseCompany();
				CurrentCompany = String.Empty;
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}
		}

		public String[] GetCompanies()
		{
			var companyNames = new System.Collections.Generic.List<String>();
			try
			{
				// The company collection is non-generic, so its values are cast to String one by
				// one; a non-string entry would throw InvalidCastException.
				companyNames.AddRange(CF.CollectionOfCompanies.Values.Cast<String>());
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}
			return companyNames.ToArray();
		}

		/// <summary>
		/// Checks that the client executable exists, then runs the license file check, and only
		/// then stores the directory in UNC form in the static CFWrapper.NavisionPath, which all
		/// instances share.
		/// </summary>
		public void SetNavisionPath(String clientDirectory, String clientExeName)
		{
			if (!File.Exists(Path.Combine(clientDirectory, clientExeName)))
			{
				throw new NavClientNotFoundException(clientExeName, clientDirectory);
			}

			if (!LicensedForCFront(clientDirectory))
			{
				throw new NavLicenseCFrontNotFoundException();
			}

			try
			{
				CFWrapper.NavisionPath = FileUtility.ConvertToUNC(clientDirectory);
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}
		}

		public void SetFilter(Int32 hTable, Int32 fieldNumber, String value)
		{
			try
			{
				CF.SetFilter(hTable, fieldNumber, value);
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}
		}

		public String GetTableView(Int32 hTable, Boolean useFieldNames)
		{
			String tableView = String.Empty;

			try
			{
				tableView = CF.GetView(hTable, useFieldNames);
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}

			return tableView;
		}

		/// <summary>
		/// A null view is passed to the wrapper as an empty string.
		/// </summary>
		public void SetTableView(Int32 hTable, String view)
		{
			if (view == null)
			{
				view = String.Empty;
			}

			try
			{
				CF.SetView(hTable, view);
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}
		}

		public Int32 CountRecords(Int32 hTable)
		{
			Int32 count = 0;
			try
			{
				count = CF.RecordCount(hTable);
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}
			return count;

		}

		/// <summary>
		/// Maps the wrapper's typed value to a plain .NET object by field type. BigInteger becomes
		/// Int64, Binary and Blob become byte arrays, and Duration and Guid come back as the
		/// wrapper's string form through a second wrapper call. A DateTime without a value becomes
		/// null; otherwise it is converted to local time.
		/// </summary>
		public Object GetFieldData(Int32 hTable, Int32 hRec, Int32 fieldNumber)
		{
			// Only a placeholder: every CFrontException in the try block ends in a throw, so the
			// switch always sees a value returned by the wrapper.
			NavisionValue navValue = default(NavisionValue);
			try
			{
				navValue = CF.GetFieldData(hTable, hRec, fieldNumber);
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}

			switch (navValue.FieldType)
			{
				case NavisionFieldType.BigInteger:
					NavisionBigInteger bi = (NavisionBigInteger)navValue;
					return bi.ToInt64();
				case NavisionFieldType.Binary:
				case NavisionFieldType.Blob:
					return navValue.Bytes;
				case NavisionFieldType.Boolean:
					NavisionBoolean b = (NavisionBoolean)navValue;
					return b.Value;
				case NavisionFieldType.Code:
					NavisionCode code = (NavisionCode)navValue;
					return code.ToString();
				case NavisionFieldType.Date:
					Object date;
					try
					{
						NavisionDate navisionDate = (NavisionDate)navValue;
						date = navisionDate.Value;
					}
					catch (FormatException)
					{
						date = DateTime.MinValue;
					}
					return date;
				case NavisionFieldType.DateFormula:
					NavisionDateFormula df = (NavisionDateFormula)navValue;
					return df.Value;
				case NavisionFieldType.DateTime:
					NavisionDateTime dt = (NavisionDateTime)navValue;
					var dateTime = dt.Value;
					return (dateTime.HasValue) ? (Object)dateTime.Value.ToLocalTime() : null;
				case NavisionFieldType.Decimal:
					NavisionDecimal dec = (NavisionDecimal)navValue;
					return dec.Value;
				case NavisionFieldType.Duration:
				case NavisionFieldType.Guid:
					return CF.FieldToString(hTable, hRec, fieldNumber);
				case NavisionFieldType.Integer:
					NavisionInteger navInt = (NavisionInteger)navValue;
					return navInt.Value;
				case NavisionFieldType.Option:
					NavisionOption option = (NavisionOption)navValue;
					return option.Value;
				case NavisionFieldType.RecordId:
					NavisionRecordId recordId = (NavisionRecordId)navValue;
					return recordId.Value;
				case NavisionFieldType.TableFilter:
					NavisionTableFilter tableFilter = (NavisionTableFilter)navValue;
					return tableFilter.Value;
				case NavisionFieldType.Text:
					NavisionText text = (NavisionText)navValue;
					return text.Value;
				case NavisionFieldType.Time:
					NavisionTime time = (NavisionTime)navValue;
					return time.Value;
				default:
					throw new InvalidOperationException(String.Format("Field type '{0}' is not supported.", navValue.FieldType));
			}
		}

		/// <summary>
		/// Turns the object into the string that the private overload encodes for the field's
		/// actual type. For a Date field, a DateTime is formatted by DateUtility, except MinValue,
		/// which stays empty. Null stays an empty string, and anything else uses ToString, so the
		/// result must parse for the field type.
		/// </summary>
		public void SetFieldData(Int32 hTable, Int32 hRec, Int32 fieldNumber, Object data)
		{
			string fValue = string.Empty;

			NavisionFieldType type = GetFieldType(hTable, fieldNumber);

			if (type == NavisionFieldType.Date && data is DateTime)
			{
				DateTime date = (DateTime)data;
				if (date != DateTime.MinValue)
				{
					fValue = DateUtility.DateToString(date, null);
				}
			}
			else if (data != null)
			{
				fValue = data.ToString();
			}

			SetFieldData(hTable, hRec, fieldNumber, type, fValue);
		}

		public void SetFieldData(Int32 hTable, Int32 hRec, Int32 fieldNumber, String data)
		{
			NavisionFieldType type = GetFieldType(hTable, fieldNumber);
			SetFieldData(hTable, hRec, fieldNumber, type, data);
		}

		/// <summary>
		/// Allocates a scratch record, asks the wrapper for the sums of the one field, reads the
		/// result back through GetFieldData, converts it to Double and frees the record.
		/// </summary>
		public Double SumFieldByIndex(Int32 hTable, Int32 fieldNumber)
		{
			Int32 hRec = OpenRecord(hTable);

			CalculateSums(hTable, hRec, new[] { fieldNumber });

			Double sum = Convert.ToDouble(GetFieldData(hTable, hRec, fieldNumber));

			FreeRecord(hRec);

			return sum;
		}

		/// <summary>
		/// Takes a table number rather than a handle: it opens its own table and closes it in the
		/// finally block, even when the lookup throws.
		/// </summary>
		public String GetFieldOptionString(Int32 tableNumber, Int32 fieldNumber)
		{
			String optionString = String.Empty;

			Int32 hTable = OpenTable(tableNumber);
			try
			{
				optionString = CF.FieldOption(hTable, fieldNumber);
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}
			finally
			{
				CloseTable(hTable);
			}
			return optionString;
		}

		public void CalculateFlowField(Int32 hTable, Int32 hRec, Int32 fieldNumber)
		{
			try
			{
				CF.CalcFields(hTable, hRec, new[] { fieldNumber });
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}
		}

		public Int32 OpenTable(Int32 tableNumber)
		{
			Int32 hTable = 0;

			try
			{
				hTable = CF.OpenTable(tableNumber);
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}

			return hTable;
		}

		public void CloseTable(Int32 hTable)
		{
			try
			{
				CF.CloseTable(hTable);
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}
		}

		/// <summary>
		/// Unlike the other wrappers, it does not map errors: any CFrontException just makes it
		/// return null.
		/// </summary>
		public Int32[] GetSumIndexFields(Int32 hTable, Int32[] key)
		{
			try
			{
				return CF.KeySumFields(hTable, key);
			}
			catch (CFrontException)
			{
				return null;
			}
		}

		/// <summary>
		/// Passing a null current key to NextKey is how the first key, which this method treats as
		/// the primary key, is requested.
		/// </summary>
		public Int32[] GetPrimaryKey(Int32 hTable)
		{
			return GetNextKey(hTable, null);
		}

		public Int32[] GetNextKey(Int32 hTable, Int32[] currentKey)
		{
			Int32[] newKey = null;

			try
			{
				newKey = CF.NextKey(hTable, currentKey);
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}

			return newKey;
		}

		public Int32[] GetCurrentKey(Int32 hTable)
		{
			Int32[] key = null;

			try
			{
				key = CF.GetCurrentKey(hTable);
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}

			return key;
		}
		public void SetCurrentKey(Int32 hTable, Int32[] key)
		{
			try
			{
				CF.SetCurrentKey(hTable, key);
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}
		}
		public Int32 OpenRecord(Int32 hTable)
		{
			Int32 hRec = 0;

			try
			{
				hRec = CF.AllocRecord(hTable);
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}

			return hRec;
		}

		/// <summary>
		/// Allocates a new record on the table and copies hRec into it; the caller owns the
		/// returned handle and must free it with FreeRecord.
		/// </summary>
		public Int32 CopyRecord(Int32 hTable, Int32 hRec)
		{
			Int32 newHRec = OpenRecord(hTable);

			try
			{
				CF.CopyRecord(hTable, newHRec, hRec);
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}

			return newHRec;
		}

		public void FreeRecord(Int32 hRec)
		{
			try
			{
				CF.FreeRecord(hRec);
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}
		}

		public Boolean FindRecordSet(Int32 hTable, Int32 hRec)
		{
			Boolean found = false;
			try
			{
				// Each find calls Allow with RecordNotFound directly before its lookup, and
				// MoveToRecord does the same.
				CF.Allow(NavisionAllowedError.RecordNotFound);
				found = CF.FindSet(hTable, hRec, false, false);
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}
			return found;
		}

		public Boolean FindRecord(Int32 hTable, Int32 hRec)
		{
			Boolean found = false;
			try
			{
				CF.Allow(NavisionAllowedError.RecordNotFound);
				// The "=" argument is used by FindRecord and "+" by FindLastRecord; both are
				// passed straight to the wrapper's FindRecord.
				found = CF.FindRecord(hTable, hRec, "=");
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}
			return found;
		}

		/// <summary>
		/// Positions hRec by a signed, one-based position: non-negative numbers count from the
		/// first record and negative numbers from the last. For example, 3 finds the first record,
		/// drops to 2 and moves forward 2 to reach the third. -1 finds the last record, rises to 0
		/// and stops there. 0 also stops on the first record. If the first-record lookup fails, the
		/// last-record lookup is tried before the method returns false.
		/// </summary>
		public Boolean FindRecord(Int32 hTable, Int32 hRec, Int32 recordNumber)
		{
			if ((recordNumber >= 0 && FindFirstRecord(hTable, hRec)) || FindLastRecord(hTable, hRec))
			{
				recordNumber -= Math.Sign(recordNumber);

				// The step is cast to Int16 because MoveToRecord takes a short.
				return ((Math.Abs(recordNumber) < 1) || (MoveToRecord(hTable, hRec, (Int16)recordNumber)));
			}
			else
			{
				return false;
			}
		}

		public Boolean FindFirstRecord(Int32 hTable, Int32 hRec)
		{
			Boolean found = false;
			try
			{
				CF.Allow(NavisionAllowedError.RecordNotFound);
				found = CF.FindFirstRecord(hTable, hRec);
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}
			return found;
		}

		public Boolean FindLastRecord(Int32 hTable, Int32 hRec)
		{
			Boolean found = false;
			try
			{
				CF.Allow(NavisionAllowedError.RecordNotFound);
				found = CF.FindRecord(hTable, hRec, "+");
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}
			return found;
		}

		public Boolean FindNextRecord(Int32 hTable, Int32 hRec)
		{
			return MoveToRecord(hTable, hRec, 1);
		}

		public Boolean FindPreviousRecord(Int32 hTable, Int32 hRec)
		{
			return MoveToRecord(hTable, hRec, -1);
		}

		/// <summary>
		/// Tests a value against a filter without touching real data. It inserts a single record
		/// holding the value into a temporary copy of the table, applies the filter to that field
		/// and reports whether any record still matches. The finally block frees the record and
		/// closes the temporary table on success or failure.
		/// </summary>
		public Boolean FilterMatchesValue(Int32 tableNumber, Int32 fieldNumber, Object fieldValue, String filter)
		{
			Int32 hTable = 0;
			Int32 hRec = 0;

			try
			{
				hTable = OpenTemporaryTable(tableNumber);
				hRec = OpenRecord(hTable);

				InitRecord(hTable, hRec);
				SetFieldData(hTable, hRec, fieldNumber, fieldValue);
				InsertRecord(hTable, hRec);

				SetFilter(hTable, fieldNumber, filter);
				return FindFirstRecord(hTable, hRec);
			}
			finally
			{
				FreeRecord(hRec);
				CloseTable(hTable);
			}
		}

		/// <summary>
		/// Requires an open company and reads every record of dimTable as code and caption strings
		/// in wrapper key order. The cache is keyed only by company, so the table and field
		/// arguments of a later call for the same company don't change the result. The allocated
		/// record is not freed here, and the table is closed only when the loop finishes without an
		/// exception.
		/// </summary>
		public System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<String, String>> GetDimCodes(Int32 dimTable, Int32 codeField, Int32 codeCaptionField)
		{
			if (String.IsNullOrEmpty(CurrentCompany))
			{
				throw new InvalidOperationException("You must first open a company before retrieving dimension codes.");
			}

			if (!myDimCodes.ContainsKey(CurrentCompany))
			{
                var retCodes = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<String, String>>();
				try
				{
					Int32 hTable = OpenTable(dimTable);
					Int32 hRec = OpenRecord(hTable);

					if (FindRecordSet(hTable, hRec))
					{
						do
						{
							String code = FieldToString(hTable, hRec, codeField);
							String codeCaption = FieldToString(hTable, hRec, codeCaptionField);
							retCodes.Add(new System.Collections.Generic.KeyValuePair<string, string>(code, codeCaption));
						}
						while (FindNextRecord(hTable, hRec));
					}
					CloseTable(hTable);
				}
				catch
				{
					throw;
				}
				// The dimension codes are cached for each company once reading succeeded, and
				// every later call for that company returns them until this object is discarded.
				myDimCodes.Add(CurrentCompany, retCodes.ToArray());
			}
			return myDimCodes[CurrentCompany];
		}

		/// <summary>
		/// Always ends in a throw. Module 45 code 302 and module 1 code 183 get their own
		/// exceptions, modules 19 and 93 go to their own handlers, and every other case becomes a
		/// JetFrontException. Because it never returns normally, the caller's code after a catch is
		/// never reached.
		/// </summary>
		private void HandleCFrontException(CFrontException exception)
		{
			switch (exception.Module)
			{
				case 19:
					HandleModule19Exception(exception);
					break;
				case 45:
					if (exception.Code == 302)
					{
						throw new NavLoginFailedException();
					}
					break;
				case 93:
					HandleModule93Exception(exception);
					break;
				case 1:
					if (exception.Code == 183)
					{
						throw new NavLocalDatabaseInUseException(exception);
					}
					break;
			}

			throw new JetFrontException(exception.Module, exception.Code, exception.Message);
		}

		private void HandleModule19Exception(CFrontException exception)
		{
			switch (exception.Code)
			{
				case 1237:
				case 1238:
				case 1314:
					throw new NavLoginFailedException();
				case 1363:
					// This return only leaves the module handler; the caller then throws the
					// generic JetFrontException.
					return;
				case 1364:
					throw new NavLicenseExpiredException();
				default:
					throw new JetFrontException(exception.Module, exception.Code, exception.Message);
			}
		}

		private void HandleModule93Exception(CFrontException exception)
		{
			switch (exception.Code)
			{
				case 52004:
				case 52017:
					throw new NavDatabaseConversionException();
				case 53015:
					throw new NavLoginFailedException();
				default:
					throw new JetFrontException(exception.Module, exception.Code, exception.Message);
			}
		}

		/// <summary>
		/// Returns NavisionFieldType.None only as a placeholder, because a wrapper error is
		/// rethrown.
		/// </summary>
		private NavisionFieldType GetFieldType(Int32 hTable, Int32 fieldNumber)
		{
			NavisionFieldType fieldType = NavisionFieldType.None;

			try
			{
				fieldType = CF.FieldType(hTable, fieldNumber);
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}
			return fieldType;
		}

		private String FieldToString(Int32 hTable, Int32 hRec, Int32 fieldNumber)
		{
			String str = null;

			try
			{
				str = CF.FieldToString(hTable, hRec, fieldNumber);
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}
			return str;
		}

		private void CalculateSums(Int32 hTable, Int32 hRec, Int32[] fieldNumbers)
		{
			try
			{
				CF.CalcSums(hTable, hRec, fieldNumbers);
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}
		}

		private Int32 OpenTemporaryTable(Int32 tableNumber)
		{
			Int32 hTable = 0;
			try
			{
				hTable = CF.OpenTemporaryTable(tableNumber);
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}
			return hTable;
		}

		private void InitRecord(Int32 hTable, Int32 hRec)
		{
			try
			{
				CF.InitRecord(hTable, hRec);
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}
		}

		private void InsertRecord(Int32 hTable, Int32 hRec)
		{
			try
			{
				CF.InsertRecord(hTable, hRec);
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}
		}

		/// <summary>
		/// Counts as moved only when the wrapper reports exactly the requested number of steps. If
		/// it reports fewer, for example at the end of the set, the method returns false.
		/// </summary>
		private Boolean MoveToRecord(Int32 hTable, Int32 hRec, Int16 step)
		{
			Boolean moved = false;
			try
			{
				CF.Allow(NavisionAllowedError.RecordNotFound);
				moved = CF.NextRecord(hTable, hRec, step) == step;
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}
			return moved;
		}

		/// <summary>
		/// A missing license file throws rather than returning false. Otherwise the raw text
		/// decides: the result is true when it contains the first marker or lacks the second. So a
		/// file with neither marker passes, one with only the second fails, and one with both
		/// passes.
		/// </summary>
		private Boolean LicensedForCFront(String clientDirectory)
		{
			String licenseFile = Path.Combine(clientDirectory, LicenseName);
			if (!File.Exists(licenseFile))
			{
				throw new NavLicenseNotFoundException(clientDirectory);
			}

			StreamReader licenseReader = new StreamReader(licenseFile);
			String fileContents = licenseReader.ReadToEnd();
			licenseReader.Close();

			return (fileContents.Contains(@"   1,800 ") || !fileContents.Contains(@"   1,200 "));
		}

		/// <summary>
		/// Encodes a string for the wrapper by field type. Option uses Convert.ToInt32 and Integer
		/// uses Int32.Parse, so an empty string there throws FormatException, which is not a
		/// CFrontException and reaches the caller unchanged. An unlisted type gets an empty byte
		/// array.
		/// </summary>
		private Byte[] GetFieldBytes(NavisionFieldType fieldType, String value)
		{
			switch (fieldType)
			{
				case NavisionFieldType.Text:
					return NavisionText.Parse(value).GetBytes();
				case NavisionFieldType.Option:
					return (new NavisionOption(Convert.ToInt32(value)).GetBytes());
				case NavisionFieldType.BigInteger:
					return NavisionBigInteger.Parse(value).GetBytes();
				case NavisionFieldType.Binary:
					return NavisionBinary.Parse(value).GetBytes();
				case NavisionFieldType.Blob:
					return NavisionBlob.Parse(value).GetBytes();
				case NavisionFieldType.Boolean:
					return NavisionBoolean.Parse(value).GetBytes();
				case NavisionFieldType.Code:
					return NavisionCode.Parse(value).GetBytes();
				case NavisionFieldType.Date:
					return NavisionDate.Parse(value).GetBytes();
				case NavisionFieldType.DateFormula:
					return NavisionDateFormula.Parse(value).GetBytes();
				case NavisionFieldType.DateTime:
					return NavisionDateTime.Parse(value).GetBytes();
				case NavisionFieldType.Decimal:
					return NavisionDecimal.Parse(value).GetBytes();
				case NavisionFieldType.Duration:
					return NavisionDuration.Parse(value).GetBytes();
				case NavisionFieldType.Guid:
					return NavisionGuid.Parse(value).GetBytes();
				case NavisionFieldType.Integer:
					return (new NavisionInteger(Int32.Parse(value))).GetBytes();
				case NavisionFieldType.RecordId:
					return NavisionRecordId.Parse(value).GetBytes();
				case NavisionFieldType.TableFilter:
					return NavisionTableFilter.Parse(value).GetBytes();
				case NavisionFieldType.Time:
					return NavisionTime.Parse(value).GetBytes();
				default:
					return (new Byte[0]);
			}
		}

		/// <summary>
		/// The byte encoding runs inside the try, but only CFrontException from the wrapper is
		/// mapped; parse errors from GetFieldBytes pass through unchanged.
		/// </summary>
		private void SetFieldData(Int32 hTable, Int32 hRec, Int32 fieldNumber, NavisionFieldType fieldType, String data)
		{
			try
			{
				Byte[] bytes = GetFieldBytes(fieldType, data);
				CF.SetFieldData(hTable, hRec, fieldNumber, fieldType, bytes);
			}
			catch (CFrontException ex)
			{
				HandleCFrontException(ex);
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Runs once; a second call does nothing. Errors raised while disposing the wrapper are
		/// swallowed, so Disposed is always set and later calls through CF throw
		/// ObjectDisposedException.
		/// </summary>
		protected void Dispose(Boolean disposing)
		{
			if (!Disposed)
			{
				if (disposing)
				{
					try
					{
						myCF?.Dispose();
					}
					catch (CFrontException) { }
					catch (IOException) { }
				}
				Disposed = true;
			}
		}

		#endregion

		/// <summary>
		/// Returning null gives this remoted object an unlimited lifetime, so it is not released
		/// while a remote client still holds a proxy.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
