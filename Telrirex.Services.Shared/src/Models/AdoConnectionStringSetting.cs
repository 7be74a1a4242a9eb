/*
 * Turns an ADO-style connection string into a collection of per-key string settings, each with a
 * shared or local scope and an encryption flag, and turns those settings back into a connection
 * string. Assigning Value parses the string: it first adjusts the Trust Server Certificate key to
 * suit the provider, then adds one Setting per remaining key. ToString and the implicit string
 * conversion rebuild the string from the stored settings. IsShared must be set before Value is
 * assigned, as the two-argument constructor does, because scopes are picked during the parse. An
 * ArgumentException from parsing is stored in ConnectionStringParsingException instead of being
 * thrown.
 */
using System;
using System.Data.Common;
using System.Reflection;
using System.Runtime.Serialization;
using GartaDex;

namespace Telrirex.Services.Shared.Models
{
	[Obfuscation(Exclude = true)]
	[CollectionDataContract(Name = "AdoConnectionStringSetting", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3", ItemName = "SettingItem")]
	internal class AdoConnectionStringSetting : SettingCollection<string>, ISerializableProperty<string>
	{
		private const string SettingName = "AdoConnectionString";
		public const string TrustServerCertificate = "Trust Server Certificate";
		private const string ExtendedProperties = "extended properties";
		public const string Provider = "provider";

		/// <summary>
		/// Holds the ArgumentException caught while parsing a string assigned to Value. It stays
		/// null after a successful parse, and nothing in this class resets it once set.
		/// </summary>
		public Exception ConnectionStringParsingException { get; private set; }

		/// <summary>
		/// Hides the base Value. Reading it rebuilds the string through ToString. Writing it parses
		/// the string and appends the resulting settings to Values without removing the entries
		/// already there.
		/// </summary>
		public new string Value
		{
			get => this.ToString();
            set
            {
				var dcsb = new DbConnectionStringBuilder();
				try
				{
					// Setting ConnectionString parses the input, and a malformed string throws
					// ArgumentException here. The exception is caught below, so no settings are
					// added for that string.
					dcsb.ConnectionString = value;

					//remove the Trust Server Certificate from the connection string if it was part of the Extended Properties
					//since it is a well known attribute we support it during this process
					if (dcsb.ContainsKey(ExtendedProperties) && Convert.ToString(dcsb[ExtendedProperties]).ToLower().Contains(TrustServerCertificate.ToLower()))
						dcsb.Remove(ExtendedProperties);

					//default Trust Server Certificate to true for SQL Server if not specified
					if (dcsb.ContainsKey(Provider) && AdoShared.ProviderIsSql(dcsb[Provider].ToString()))
                    {
						// For a SQL provider, an explicit Trust Server Certificate value is kept
						// as it is. The key is set to true only when it is missing.
						if(!dcsb.ContainsKey(TrustServerCertificate))
							dcsb[TrustServerCertificate] = true;
					}
					else
                    {
						//remove the Trust Server Certificate misc option if the source is not SQL 
						//as this is a SQL only property
						dcsb.Remove(TrustServerCertificate);
                    }

					// Each key left in the builder becomes one Setting. In a non-shared collection
					// every key is Local. In a shared one, GetDefaultSharedScope picks the scope.
					// For example, a shared "Server=s;Pwd=p" gives Server as Shared and not
					// encrypted, and Pwd as Local and encrypted.
					foreach (string key in dcsb.Keys)
					{
						SettingScope scope = this.IsShared ? this.GetDefaultSharedScope(key) : SettingScope.Local;
						var sv = new SettingValue<string>(Convert.ToString(dcsb[key]), scope);
						var isEncrypted = this.IsEncrypted(key);
						this.Values.Add(new Setting<string>(key, sv, isEncrypted));
					}
				}
				catch (ArgumentException ae)
				{
					this.ConnectionStringParsingException = ae;
				}
			}
		}
        /// <summary>
        /// Creates an empty collection under a caller-chosen name. Nothing is parsed, and IsShared
        /// stays false.
        /// </summary>
        public AdoConnectionStringSetting(string name):base(name)
        {
        }

        /// <summary>
        /// Creates an empty collection named SettingName.
        /// </summary>
        public AdoConnectionStringSetting() : base(SettingName )
		{
		}

		/// <summary>
		/// Adds the source's entries as they are, without calling Clone on them as Clone does, into
		/// a collection named SettingName.
		/// </summary>
		public AdoConnectionStringSetting(SettingCollection<string> settings) : this()
		{
			foreach (var val in settings.Values)
			{
				this.Values.Add(val);
			}
		}
		public AdoConnectionStringSetting(string connectionString,bool isShared):this()
        {
			// This is assigned before Value because the setter reads IsShared to choose each key's
			// scope.
			this.IsShared = isShared;
			Value = connectionString;
        }
		/// <summary>
		/// Matches the accepted password key spellings, ignoring case. Together with
		/// IsUserIdAttribute it decides IsEncrypted.
		/// </summary>
		public static bool IsPasswordAttribute(string attribute)
		{
			return string.Equals(attribute, "Password", StringComparison.InvariantCultureIgnoreCase) ||
			       string.Equals(attribute, "Pwd", StringComparison.InvariantCultureIgnoreCase) ||
			       string.Equals(attribute, "PW", StringComparison.InvariantCultureIgnoreCase) ||
			       string.Equals(attribute, "Jet OLEDB:Database Password", StringComparison.InvariantCultureIgnoreCase);
		}

		private bool IsShared { get; set; }

		/// <summary>
		/// Matches the accepted user-id key spellings, ignoring case. For example, "uid" and "UID"
		/// both match "UId".
		/// </summary>
		public static bool IsUserIdAttribute(string attribute)
		{
			return string.Equals(attribute, "User ID", StringComparison.InvariantCultureIgnoreCase) ||
			       string.Equals(attribute, "UserID", StringComparison.InvariantCultureIgnoreCase) ||
			       string.Equals(attribute, "Username", StringComparison.InvariantCultureIgnoreCase) ||
			       string.Equals(attribute, "LogonID", StringComparison.InvariantCultureIgnoreCase) ||
			       string.Equals(attribute, "Login", StringComparison.InvariantCultureIgnoreCase) ||
			       string.Equals(attribute, "user", StringComparison.InvariantCultureIgnoreCase) ||
			       string.Equals(attribute, "UId", StringComparison.InvariantCultureIgnoreCase) ||
			       string.Equals(attribute, "Account", StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Adds a setting directly, with no parsing and no default scope; the caller supplies both
		/// the scope and the encryption flag.
		/// </summary>
		public void Add(string name, SettingValue<string> value, bool isEncrypted = false)
		{
			this.Values.Add(new Setting<string>(name, value, isEncrypted));
		}


		/// <summary>
		/// Returns true for any user-id or password key, so both kinds of credential get the
		/// encrypted flag.
		/// </summary>
		public bool IsEncrypted(string settingName)
		{
			return IsPasswordAttribute(settingName) || IsUserIdAttribute(settingName);
		}


		/// <summary>
		/// Compares against a fixed list of keys, ignoring case, such as server, database and
		/// provider keys. A key outside the list, such as "Timeout", gets Local.
		/// </summary>
		private SettingScope GetDefaultSharedScope(string settingName)
		{
			// Only certain setting keys can be shared by default; all others default to Local if not specified
			if (string.Equals(settingName, "Advantage Server Type", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "app", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "Catalog", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "Connection Type", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "Data Source", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "Database", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "Database Name", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "DataDirectory", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "DataSource", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "DataSourceName", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "db", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "DbName", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "Dbq", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "DSN", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "Driver", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "Eng", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "FILEDSN", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "Host", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "Hostname", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "InformixServer", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "Initial Catalog", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "Integrated Security", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "Location", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "NA", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "Network Address", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "Network Transport Library", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "NetworkAddress", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "Node", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "Port", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "Protocol", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "Provider", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "Remote Server", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "Server", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "Server Name", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "Server Port Address", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "ServerName", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "ServerType", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "Service", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "SourceDB", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "SourceType", StringComparison.InvariantCultureIgnoreCase) ||
				string.Equals(settingName, "Srvr", StringComparison.InvariantCultureIgnoreCase))
			{
				return SettingScope.Shared;
			}

			return SettingScope.Local;
		}

		/// <summary>
		/// A key is locked to shared scope when its default scope is Shared. Integrated Security is
		/// the exception: it defaults to Shared but is left unlocked. For example, "Server" is
		/// locked, while "Integrated Security" and "Pwd" are not.
		/// </summary>
		public override bool IsSharedScopeLocked(string settingName)
		{
			return !string.Equals(settingName, "Integrated Security", StringComparison.InvariantCultureIgnoreCase) &&
				GetDefaultSharedScope(settingName) == SettingScope.Shared;
		}

		public override SettingCollection<string> Clone()
		{
			// The copy is built with the parameterless constructor, so it is named SettingName and
			// has IsShared false, whatever this instance was built with. Each entry is copied with
			// its own Clone.
			var clone = new AdoConnectionStringSetting();
			foreach (var setting in this.Values)
			{
				clone.Values.Add(setting.Clone());
			}
			return clone;
		}

		public static implicit operator string(AdoConnectionStringSetting connectionString)
		{
			// A null instance converts to an empty string, not null.
			return connectionString?.ToString() ?? string.Empty;
		}

		// Does not support application of scope from local to agent to shared!
		public override string ToString()
		{
			// Settings whose Value is null are skipped. When two settings share a name, the
			// builder's indexer overwrites, so the later one wins.
			DbConnectionStringBuilder dcsb = new DbConnectionStringBuilder();
			foreach (var setting in this.Values)
			{
				if (setting.Value != null)
				{
					dcsb[setting.Name] = setting.Value.Value;
				}
			}
			return dcsb.ConnectionString;
		}
	}
}
