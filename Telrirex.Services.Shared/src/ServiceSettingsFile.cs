using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GartaDex;
using Microsoft.Data.SqlClient;

namespace Telrirex.Services.Shared
{
	/// <summary>
	/// The service tier's settings (ServiceTierHost, HttpsPort, DatabaseServer, JetHubUrl ...), kept as
	/// &lt;add key="" value=""/&gt; entries of the appSettings section in ServiceSettings.config.
	/// </summary>
	public class ServiceSettingsFile
	{
		private readonly Dictionary<string, string> mySettings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// An empty path means ServiceSettings.config beside the running program. A missing file
		/// throws FileNotFoundException.
		/// </summary>
		public ServiceSettingsFile(string path)
		{
			FilePath = string.IsNullOrEmpty(path) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceSettings.config") : path;
			foreach (XElement setting in XDocument.Load(FilePath).Descendants("appSettings").Elements("add"))
			{
				mySettings[(string)setting.Attribute("key")] = (string)setting.Attribute("value");
			}
		}

		public string FilePath { get; }

		/// <summary>
		/// A key that is not in the file reads as null.
		/// </summary>
		public string this[string key]
		{
			get { return mySettings.TryGetValue(key, out string value) ? value : null; }
			set { mySettings[key] = value; }
		}

		public void Save()
		{
			new XDocument(new XElement("configuration", new XElement("appSettings",
				mySettings.Select(s => new XElement("add", new XAttribute("key", s.Key), new XAttribute("value", s.Value ?? string.Empty)))))).Save(FilePath);
		}

		/// <summary>
		/// "Windows" in DatabaseSecurity selects integrated security, anything else the SQL user.
		/// </summary>
		public string GetSqlConnectionString()
		{
			return new SqlConnectionStringBuilder(DatabaseUtility.GetSqlDatabasesConnectionString(this["DatabaseServer"], this["DatabaseSecurity"] == "Windows", this["DatabaseUsername"], this["DatabaseUserPassword"]))
			{
				InitialCatalog = this["DatabaseName"] ?? string.Empty,
				MultipleActiveResultSets = true
			}.ToString();
		}

		/// <summary>
		/// One "Name=Value" line per setting; the database password is masked.
		/// </summary>
		public override string ToString()
		{
			return string.Join(Environment.NewLine, mySettings.Select(s => $"{s.Key}={(s.Key == "DatabaseUserPassword" ? new string('*', 8) : s.Value)}"));
		}
	}
}
