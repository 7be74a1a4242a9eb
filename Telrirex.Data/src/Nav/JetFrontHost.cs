/*
 * Hosts a JetFront instance and forwards each IJetFront member to it unchanged, adding isolation
 * and cleanup around it. The constructor first copies the CFront libraries into a fresh temporary
 * folder. It then builds JetFront against that folder, either directly or inside a new AppDomain
 * based on this assembly's directory. If construction inside the domain throws, the domain is
 * unloaded and JetFront is built in-process instead. Dispose releases JetFront, then the domain,
 * then the temporary folder, with each later step in a finally block so it still runs when an
 * earlier one throws.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using Telrirex.Data.Nav.CFront;
using Telrirex.Data.Shared.Nav;

namespace Telrirex.Data.Nav
{
	internal class JetFrontHost : IJetFront
	{
		#region Constructor

		public JetFrontHost(string cfrontDirectory, string cfrontTempFilesDirectory, NavisionDriverType driverType, bool useAppDomain)
		{
			// The temporary folder must exist before JetFront is created, because both
			// construction paths pass its path to the JetFront constructor.
			this.TempCFrontDirectory = CreateTempCFrontDirectory(cfrontDirectory, cfrontTempFilesDirectory);
			this.JetFront = (useAppDomain ? this.CreateJetFront(driverType) : new JetFront(this.TempCFrontDirectory, driverType));
		}

		#endregion

		#region Properties

		/// <summary>
		/// Created either in this domain or through JetFrontDomain; every forwarded call below goes
		/// through it.
		/// </summary>
		private JetFront JetFront { get; set; }

		/// <summary>
		/// Stays null for in-process hosting and is reset to null after the fallback in
		/// CreateJetFront, so Dispose only unloads a domain that still holds the instance.
		/// </summary>
		private AppDomain JetFrontDomain { get; set; }

		private string TempCFrontDirectory { get; set; }
		/// <summary>
		/// Set during cleanup so that repeated Dispose calls become no-ops.
		/// </summary>
		private bool Disposed { get; set; }

		#endregion

		#region IJetFront Members

		public string CurrentCompany => JetFront.CurrentCompany;

		public bool HideErrors
		{
			get => JetFront.HideErrors;
			set => JetFront.HideErrors = value;
		}

		public string Version => JetFront.Version;

		#region CFront calls

		public void CalculateFlowField(int hTable, int hRec, int fieldNumber)
		{
			JetFront.CalculateFlowField(hTable, hRec, fieldNumber);
		}

		public void CloseCompany()
		{
			JetFront.CloseCompany();
		}

		public void CloseDatabase()
		{
			JetFront.CloseDatabase();
		}

		public void CloseTable(int hTable)
		{
			JetFront.CloseTable(hTable);
		}

		public int CopyRecord(int hTable, int hRec)
		{
			return JetFront.CopyRecord(hTable, hRec);
		}

		public int CountRecords(int hTable)
		{
			return JetFront.CountRecords(hTable);
		}

		public bool FilterMatchesValue(int tableNumber, int fieldNumber, object fieldValue, string filter)
		{
			return JetFront.FilterMatchesValue(tableNumber, fieldNumber, fieldValue, filter);
		}

		public bool FindFirstRecord(int hTable, int hRec)
		{
			return JetFront.FindFirstRecord(hTable, hRec);
		}

		public bool FindLastRecord(int hTable, int hRec)
		{
			return JetFront.FindLastRecord(hTable, hRec);
		}

		public bool FindNextRecord(int hTable, int hRec)
		{
			return JetFront.FindNextRecord(hTable, hRec);
		}

		public bool FindPreviousRecord(int hTable, int hRec)
		{
			return JetFront.FindPreviousRecord(hTable, hRec);
		}

		public bool FindRecord(int hTable, int hRec)
		{
			return JetFront.FindRecord(hTable, hRec);
		}

		public bool FindRecord(int hTable, int hRec, int recordNumber)
		{
			return JetFront.FindRecord(hTable, hRec, recordNumber);
		}

		public bool FindRecordSet(int hTable, int hRec)
		{
			return JetFront.FindRecordSet(hTable, hRec);
		}

		public void FreeRecord(int hRec)
		{
			JetFront.FreeRecord(hRec);
		}

		public string[] GetCompanies()
		{
			return JetFront.GetCompanies();
		}

		public int[] GetCurrentKey(int hTable)
		{
			return JetFront.GetCurrentKey(hTable);
		}

		public IEnumerable<KeyValuePair<string, string>> GetDimCodes(int dimTable, int codeField, int codeCaptionField)
		{
			return JetFront.GetDimCodes(dimTable, codeField, codeCaptionField);
		}

		public object GetFieldData(int hTable, int hRec, int fieldNumber)
		{
			return JetFront.GetFieldData(hTable, hRec, fieldNumber);
		}

		public string GetFieldOptionString(int tableNumber, int fieldNumber)
		{
			return JetFront.GetFieldOptionString(tableNumber, fieldNumber);
		}

		public int[] GetNextKey(int hTable, int[] currentKey)
		{
			return JetFront.GetNextKey(hTable, currentKey);
		}

		public int[] GetPrimaryKey(int hTable)
		{
			return JetFront.GetPrimaryKey(hTable);
		}

		public int[] GetSumIndexFields(int hTable, int[] key)
		{
			return JetFront.GetSumIndexFields(hTable, key);
		}

		public string GetTableView(int hTable, bool useFieldNames)
		{
			return JetFront.GetTableView(hTable, useFieldNames);
		}

		public void OpenCompany(string company)
		{
			JetFront.OpenCompany(company);
		}

		public void OpenLocalConnection(string database, NavisionNetType netType, int cacheSize, bool commitCache, bool windowsAuthentication, string userId, string password)
		{
			JetFront.OpenLocalConnection(database, netType, cacheSize, commitCache, windowsAuthentication, userId, password);
		}

		public void OpenNativeConnection(string serverName, NavisionNetType netType, int cacheSize, bool commitCache, bool windowsAuthentication, string userId, string password)
		{
			JetFront.OpenNativeConnection(serverName, netType, cacheSize, commitCache, windowsAuthentication, userId, password);
		}

		public void OpenSqlConnection(string serverName, string database, NavisionNetType netType, int cacheSize, bool commitCache, bool windowsAuthentication, string userId, string password)
		{
			JetFront.OpenSqlConnection(serverName, database, netType, cacheSize, commitCache, windowsAuthentication, userId, password);
		}

		public int OpenRecord(int hTable)
		{
			return JetFront.OpenRecord(hTable);
		}

		public int OpenTable(int tableNumber)
		{
			return JetFront.OpenTable(tableNumber);
		}

		public void SetCurrentKey(int hTable, int[] key)
		{
			JetFront.SetCurrentKey(hTable, key);
		}

		public void SetFieldData(int hTable, int hRec, int fieldNumber, object data)
		{
			JetFront.SetFieldData(hTable, hRec, fieldNumber, data);
		}

		public void SetFieldData(int hTable, int hRec, int fieldNumber, string data)
		{
			JetFront.SetFieldData(hTable, hRec, fieldNumber, data);
		}

		public void SetFilter(int hTable, int fieldNumber, string value)
		{
			JetFront.SetFilter(hTable, fieldNumber, value);
		}

		public void SetNavisionPath(string clientDirectory, string clientExeName)
		{
			JetFront.SetNavisionPath(clientDirectory, clientExeName);
		}

		public void SetTableView(int hTable, string view)
		{
			JetFront.SetTableView(hTable, view);
		}

		public double SumFieldByIndex(int hTable, int fieldNumber)
		{
			return JetFront.SumFieldByIndex(hTable, fieldNumber);
		}

		#endregion

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		protected void Dispose(bool disposing)
		{
			// A second Dispose returns here, so the domain is not unloaded twice and the folder
			// deletion is not repeated.
			if (Disposed)
			{
				return;
			}
			try
			{
				var jetFront = JetFront;
				jetFront?.Dispose();
			}
			finally
			{
				// The nested finally blocks keep the order JetFront, domain, folder, and make sure
				// Disposed is set and the folder deletion is attempted even when disposing
				// JetFront or unloading the domain throws.
				try
				{
					if (JetFrontDomain != null)
					{
						AppDomain.Unload(JetFrontDomain);
					}
				}
				finally
				{
					Disposed = true;
					// Deletion comes last, after JetFront and its domain have been released.
					DeleteTempCFrontDirectory();
				}
			}
		}

		#region Private methods

		private JetFront CreateJetFront(NavisionDriverType driverType)
		{
			var jetFrontType = typeof(JetFront);

			JetFrontDomain = CreateJetFrontDomain();

			// The new domain loads JetFront from the same file path as the type already loaded
			// here.
			var jetFrontAssemblyName = jetFrontType.Assembly.Location;

			// Registered before the cross-domain call, so that assembly loads this domain cannot
			// satisfy by itself are looked up through CurrentDomain_AssemblyResolve.
			AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

			// Same constructor arguments as the in-process path: the temporary folder and the
			// driver type.
			var arguments = new object[] { TempCFrontDirectory, driverType };

			try
			{
				return (JetFront)JetFrontDomain.CreateInstanceFromAndUnwrap(jetFrontAssemblyName, jetFrontType.FullName, false, BindingFlags.CreateInstance, null, arguments, null, null);
			}
			catch (TargetInvocationException)
			{
				try
				{
					return new JetFront(TempCFrontDirectory, driverType);
				}
				finally
				{
					// The unused domain is unloaded once the in-process instance is created; the
					// temp directory stays until this host is disposed.
					AppDomain.Unload(JetFrontDomain);
					JetFrontDomain = null;
				}
			}
		}

		private AppDomain CreateJetFrontDomain()
		{
			var setup = new AppDomainSetup();

			// CodeBase is a file URI, so it is converted to a local path before its directory is
			// taken.
			var thisFilePath = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
			setup.ApplicationBase = Path.GetDirectoryName(thisFilePath);
			// An empty PrivateBinPath adds no extra subfolders to probing beneath ApplicationBase.
			setup.PrivateBinPath = string.Empty;

			// A new GUID as the friendly name keeps each host's domain name distinct.
			var guid = Guid.NewGuid();

			return AppDomain.CreateDomain(
				guid.ToString(),
				null,
				setup);
		}

		/// <summary>
		/// Creates cfrontTempFilesDirectory\JetFront\&lt;new GUID&gt;, including any missing parent
		/// folders. It copies CFRONT.DLL and CFRONTSQL.DLL into that folder when they exist in
		/// cfrontDirectory; a missing file is simply skipped, so the folder can hold one, both or
		/// neither. The absolute path is returned, and each host gets its own copies.
		/// </summary>
		private string CreateTempCFrontDirectory(string cfrontDirectory, string cfrontTempFilesDirectory)
		{
			var jetfrontTempFilesDirectory = Path.Combine(cfrontTempFilesDirectory, "JetFront");
			var guid = Guid.NewGuid();

			jetfrontTempFilesDirectory = Directory.CreateDirectory(Path.Combine(jetfrontTempFilesDirectory, guid.ToString())).FullName;

			var file = Path.Combine(cfrontDirectory, "CFRONT.DLL");
			if (File.Exists(file))
			{
				File.Copy(file, Path.Combine(jetfrontTempFilesDirectory, "CFRONT.DLL"));
			}

			file = Path.Combine(cfrontDirectory, "CFRONTSQL.DLL");
			if (File.Exists(file))
			{
				File.Copy(file, Path.Combine(jetfrontTempFilesDirectory, "CFRONTSQL.DLL"));
			}

			return jetfrontTempFilesDirectory;
		}

		private void DeleteTempCFrontDirectory()
		{
			// IO and access errors are ignored so that Dispose completes; in that case the folder
			// is left on disk.
			if (Directory.Exists(TempCFrontDirectory))
			{
				try
				{
					Directory.Delete(TempCFrontDirectory, true);
				}
				catch (IOException)
				{

				}
				catch (UnauthorizedAccessException)
				{

				}
			}
		}

		/// <summary>
		/// Resolves a request in two steps. An exact full-name match returns the executing
		/// assembly. Otherwise the simple name before the first comma is looked up as
		/// &lt;name&gt;.dll in this assembly's directory, so a request for "Foo, Culture=neutral"
		/// checks &lt;dir&gt;\Foo.dll. Returning null, including after any SystemException, lets
		/// the load fail as it normally would.
		/// </summary>
		private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			try
			{
				var thisAssembly = Assembly.GetExecutingAssembly();
				if (thisAssembly.FullName == args.Name)
				{
					return thisAssembly;
				}

				var assemblyName = args.Name.Split(',')[0];
				var assemblyDirectory = Path.GetDirectoryName(new Uri(thisAssembly.CodeBase).LocalPath);
				var assemblyPath = string.Format("{0}.dll", Path.Combine(assemblyDirectory, assemblyName));

				if (File.Exists(assemblyPath))
				{
					return Assembly.LoadFrom(assemblyPath);
				}
			}
			catch (SystemException)
			{

			}
			return null;
		}

		#endregion
	}
}
