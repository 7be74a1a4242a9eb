/*
 * Stores the connection and behaviour settings of a data source as SettingValue fields. Each field
 * is exposed through a property whose setter raises OnPropertyChanged when the value differs.
 * Attributes on the properties control serialization, default scope and encryption, and map older
 * setting names to current ones through the Convert methods. Construction either clones every
 * setting from another instance or goes through the base and then LoadDefaultValues, which applies
 * these defaults after the base ones. A few getters fill values lazily: ClientPath comes from the
 * subclass's GetClientInstallationPath, TableDetailsPath from a generated unique file name, and
 * DrilldownType is forced to Grid in express modes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;

using Microsoft.Data.SqlClient;

using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Attributes;

namespace Telrirex.Data.Shared.Nav
{
	[DataContract]
	[Obfuscation(Exclude = true)]
	internal abstract class NavDataSourceInfoBase : DataSourceInfo, IAuthenticationInfo
	{
		#region Data Members

		/// <summary>
		/// Read through DrilldownType, whose getter can overwrite this field, so reading the field
		/// directly can give a different value than the property.
		/// </summary>
		[DataMember] private SettingValue<NavDrilldownType> myDrilldownType;
		[DataMember] private SettingValue<bool             > myWindowsAuthentication;
		[DataMember] private SettingValue<int              > myLCID;
		[DataMember] private SettingValue<NavSchemaObjectDropFormat> myDropFormat;
		[DataMember] private SettingValue<string           > myWebServiceServer;
		[DataMember] private SettingValue<int              > myWebServicePort;
		[DataMember] private SettingValue<string           > myWebServiceInstance;
		[DataMember] private SettingValue<int              > myWebServiceTimeout;
		[DataMember] private SettingValue<bool             > myWebServiceUsesSsl;
		[DataMember] private SettingValue<NavKeyAlgorithm  > myKeyAlgorithm;
		[DataMember] private SettingValue<string           > myDefaultCompany;
		[DataMember] private SettingValue<string           > myUserId;
		[DataMember] private SettingValue<string           > myPassword;
		[DataMember] private SettingValue<bool             > myUseSoapEnabled;
		[DataMember] private SettingValue<bool             > myUseOdataEnabled;
		[DataMember] private SettingValue<SqlAuthenticationMethod> mySqlAuthenticationMethod;
		/// <summary>
		/// Protected so subclasses can set the path directly; doing so skips both the lazy lookup
		/// in ClientPath and the change event.
		/// </summary>
		[DataMember] protected SettingValue<string> myClientPath;

		#endregion

		#region Properties

		[Serialize, DefaultScope(SettingScope.User)]
		public virtual SettingValue<bool> WindowsAuthentication
		{
			get { return myWindowsAuthentication; }
			set
			{
				// The change event fires after the field is assigned, so handlers read the new
				// value.
				var changed = myWindowsAuthentication != value;
				myWindowsAuthentication = value;
				if (changed)
				{
					OnPropertyChanged( "WindowsAuthentication" );
				}
			}
		}

		[Serialize, DefaultScope(SettingScope.User)]
		public virtual SettingValue<SqlAuthenticationMethod> SqlAuthenticationMethodType
		{
			get => mySqlAuthenticationMethod;
			set
			{
				var changed = mySqlAuthenticationMethod != value;
				mySqlAuthenticationMethod = value;
				if (changed)
				{
					OnPropertyChanged("SqlAuthenticationMethod");
				}
			}
		}

		[Serialize, DefaultScope(SettingScope.User)]
		public SettingValue<int> LCID
		{
			get { return myLCID; }
			set
			{
				var changed = myLCID != value;
				myLCID = value;
				if (changed)
				{
					OnPropertyChanged( "LCID" );
				}
			}
		}

		[Serialize, DefaultScope(SettingScope.User)]
		public SettingValue<NavSchemaObjectDropFormat> DropFormat
		{
			get { return myDropFormat; }
			set
			{
				var changed = myDropFormat != value;
				myDropFormat = value;
				if (changed)
				{
					OnPropertyChanged( "DropFormat" );
				}
			}
		}

		/// <summary>
		/// The web service settings list both User and Machine as default scopes, while the
		/// credential and locale settings list only User.
		/// </summary>
		[Serialize, DefaultScope(SettingScope.User, SettingScope.Machine)]
		public SettingValue<string> WebServiceServer
		{
			get { return myWebServiceServer; }
			set
			{
				var changed = myWebServiceServer != value;
				myWebServiceServer = value;
				if (changed)
				{
					OnPropertyChanged( "WebServiceServer" );
				}
			}
		}

		[Serialize, DefaultScope(SettingScope.User, SettingScope.Machine)]
		public SettingValue<int> WebServicePort
		{
			get { return myWebServicePort; }
			set
			{
				var changed = myWebServicePort != value;
				myWebServicePort = value;
				if (changed)
				{
					OnPropertyChanged("WebServicePort");
				}
			}
		}

		[Serialize, DefaultScope(SettingScope.User, SettingScope.Machine)]
		public SettingValue<string> WebServiceInstance
		{
			get { return myWebServiceInstance; }
			set
			{
				var changed = myWebServiceInstance != value;
				myWebServiceInstance = value;
				if (changed)
				{
					OnPropertyChanged( "WebServiceInstance" );
				}
			}
		}

		[Serialize, DefaultScope(SettingScope.User, SettingScope.Machine)]
		public SettingValue<int> WebServiceTimeout
		{
			get { return myWebServiceTimeout; }
			set
			{
				var changed = myWebServiceTimeout != value;
				myWebServiceTimeout = value;
				if (changed)
				{
					OnPropertyChanged("WebServiceTimeout");
				}
			}
		}

		[Serialize, DefaultScope(SettingScope.User, SettingScope.Machine)]
		public SettingValue<bool> WebServiceUsesSsl
		{
			get { return myWebServiceUsesSsl; }
			set
			{
				var changed = myWebServiceUsesSsl != value;
				myWebServiceUsesSsl = value;
				if (changed)
				{
					OnPropertyChanged( "WebServiceUsesSsl" );
				}
			}
		}

		[Serialize, DefaultScope(SettingScope.User)]
		public SettingValue<NavKeyAlgorithm> KeyAlgorithm
		{
			get { return myKeyAlgorithm; }
			set
			{
				var changed = myKeyAlgorithm != value;
				myKeyAlgorithm = value;
				if (changed)
				{
					OnPropertyChanged("KeyAlgorithm");
				}
			}
		}

		/// <summary>
		/// An older boolean setting named UseGridDrilldown is upgraded through
		/// ConvertUseGridDrilldownToDrilldownType: true becomes Grid, false becomes ClassicClient.
		/// </summary>
		[Serialize, DefaultScope(SettingScope.User, SettingScope.Machine)]
		[Upgrade( "UseGridDrilldown", typeof( bool ), false, "ConvertUseGridDrilldownToDrilldownType" )]
		public SettingValue<NavDrilldownType> DrilldownType
		{
			get
			{
				// In express or simulated express mode the field is overwritten on every read,
				// without a change event, so Equals, Clone and serialization then see Grid
				// whatever was stored.
				if (ProductManager.Instance.IsExpress || ProductManager.Instance.IsSimulatedExpress)
				{
					myDrilldownType = NavDrilldownType.Grid;
				}
				return myDrilldownType;
			}
			set
			{
				var changed = myDrilldownType != value;
				myDrilldownType = value;
				if (changed)
				{
					OnPropertyChanged( "DrilldownType" );
				}
			}
		}

		[Serialize, DefaultScope(SettingScope.User)]
		[Upgrade( "ClientDirectory", typeof( string ), false, "ConvertClientDirectory" )]
		[Upgrade( "ClientExeName", typeof(string), false, "ConvertClientExeName" )]
		public virtual SettingValue<string> ClientPath
		{
			get
			{
				// An empty path, which is what LoadDefaultValues stores, makes the first read ask
				// the subclass for the installation path and cache it in the field; no change
				// event is raised for this fill.
				if (string.IsNullOrEmpty( myClientPath ))
				{
					myClientPath = GetClientInstallationPath();
				}
				return myClientPath;
			}
			set
			{
				var changed = myClientPath != value;
				myClientPath = value;
				if (changed)
				{
					OnPropertyChanged( "ClientPath" );
				}
			}
		}

		/// <summary>
		/// Encrypt marks the user id, and likewise the password below, for encrypted storage; both
		/// are also part of Equals and the hash.
		/// </summary>
		[Serialize, Encrypt, DefaultScope(SettingScope.User)]
		public virtual SettingValue<string> UserId
		{
			get { return myUserId; }
			set
			{
				var changed = myUserId != value;
				myUserId = value;
				if (changed)
				{
					OnPropertyChanged( "UserId" );
				}
			}
		}

		[Serialize, Encrypt, DefaultScope(SettingScope.User)]
		public virtual SettingValue<string> Password
		{
			get { return myPassword; }
			set
			{
				var changed = myPassword != value;
				myPassword = value;
				if (changed)
				{
					OnPropertyChanged("Password");
				}
			}
		}

		[Serialize, DefaultScope(SettingScope.User, SettingScope.Machine)]
		public virtual SettingValue<bool> UseSoapEnabled
		{
			get { return myUseSoapEnabled; }
			set
			{
				// Unlike the other setters, the field is assigned only when the value differs.
				if (myUseSoapEnabled != value)
				{
					myUseSoapEnabled = value;
					OnPropertyChanged("UseSoapEnabled");
				}
			}
		}

		[Serialize, DefaultScope(SettingScope.User, SettingScope.Machine)]
		public virtual SettingValue<bool> UseOdataEnabled
		{
			get { return myUseOdataEnabled; }
			set
			{
				if (myUseOdataEnabled != value)
				{
					myUseOdataEnabled = value;
					OnPropertyChanged("UseOdataEnabled");
				}
			}
		}

		[Serialize( SerializeMemberType.Field, "myTableDetailsPath" ), DefaultScope( SettingScope.User )]
		public string TableDetailsPath
		{
			get
			{
				// if not yet set, set it to a unique file name
				if (string.IsNullOrEmpty( myTableDetailsPath ))
				{
					// Generated once, from the data source Name at first read: a Name of "Sales"
					// gives "Sales Table Details.xml" under the application data path, truncated
					// and then made unique; renaming later does not change the cached path.
					var tableDetailsFile = string.Format( "{0} Table Details.xml", FileUtility.CleanFilename( Name ) );
					myTableDetailsPath = FileUtility.GetUniqueFileName( FileUtility.TruncatePath( Path.Combine( EnvironmentUtility.ApplicationDataPath, tableDetailsFile ) ) );
				}
				return myTableDetailsPath;
			}
			set
			{
				var changed = myTableDetailsPath != value;
				myTableDetailsPath = value;
				if (changed)
				{
					OnPropertyChanged( "TableDetailsPath" );
				}
			}
		}

		virtual public string ClientDirectory
		{
			get
			{
				// An .exe path is reduced to its folder, e.g. "C:\Client\fin.exe" gives
				// "C:\Client", while a path without that extension is returned as it is; reading
				// ClientPath here can trigger the lazy installation lookup.
				return !string.IsNullOrEmpty( ClientPath ) &&
					Path.HasExtension(ClientPath) && Path.GetExtension(ClientPath).IsEquivalentTo(".exe") ?
						Path.GetDirectoryName(ClientPath) :
						(string)ClientPath;
			}
		}

		/// <summary>
		/// Defaults to false; subclasses override it to report that flow fields are always
		/// calculated.
		/// </summary>
		virtual public bool FlowFieldsAlwaysCalculated
		{
			get { return false; }
		}

		#endregion

		#region Private Fields

		/// <summary>
		/// Starts empty so the TableDetailsPath getter generates a file name on first read.
		/// </summary>
		[DataMember] private SettingValue<string> myTableDetailsPath = string.Empty;

		#endregion

		#region Constructors

		protected NavDataSourceInfoBase()
		{ }

		protected NavDataSourceInfoBase( string name, DataSourceType type, bool isShared = false ) : base( name, type, isShared )
		{ }

		/// <summary>
		/// Each setting is cloned rather than shared, so changing the copy leaves the source
		/// untouched. Assignment goes through the setters, so change events fire. Reading
		/// copyFrom.ClientPath and copyFrom.DrilldownType runs their getters, so the copy can
		/// receive a looked-up client path or a forced Grid value.
		/// </summary>
		protected NavDataSourceInfoBase( string name, NavDataSourceInfoBase copyFrom ) : base( name, copyFrom )
		{
			DropFormat = copyFrom.DropFormat.Clone();
			KeyAlgorithm = copyFrom.KeyAlgorithm.Clone();
			ClientPath = copyFrom.ClientPath.Clone();
			WebServiceServer = copyFrom.WebServiceServer.Clone();
			WebServicePort = copyFrom.WebServicePort.Clone();
			WebServiceTimeout = copyFrom.WebServiceTimeout.Clone();
			WebServiceInstance = copyFrom.WebServiceInstance.Clone();
			LCID = copyFrom.LCID.Clone();
			WindowsAuthentication = copyFrom.WindowsAuthentication.Clone();
			DrilldownType = copyFrom.DrilldownType.Clone();
			WebServiceUsesSsl = copyFrom.WebServiceUsesSsl.Clone();
			UserId = copyFrom.UserId.Clone();
			Password = copyFrom.Password.Clone();
			UseSoapEnabled = copyFrom.UseSoapEnabled.Clone();
			UseOdataEnabled = copyFrom.UseOdataEnabled.Clone();
			SqlAuthenticationMethodType = copyFrom.SqlAuthenticationMethodType.Clone();
		}

		protected NavDataSourceInfoBase( DataSourceSettings settings ) : base( settings )
		{
		}

		#endregion

		#region Overrides

		[Serialize, DefaultScope(SettingScope.User)]
		public override SettingValue<string> DefaultCompany
		{
			get { return myDefaultCompany; }
			set
			{
				var changed = myDefaultCompany != value;
				myDefaultCompany = value;
				if (changed)
				{
					OnPropertyChanged( "DefaultCompany" );
				}
			}
		}

		/// <summary>
		/// Capability flags reported to the rest of the program: companies, G/L, key specification
		/// and flow fields are supported, sub-queries and friendly names are not.
		/// </summary>
		public override bool SupportsCompanies { get { return true; } }
		public override bool SupportsGL { get { return true; } }
		public override bool SupportsKeySpecification { get { return true; } }
		public override bool SupportsFlowFields { get { return true; } }
		public override bool SupportsSubQueries { get { return false; } }
		public override bool SupportsFriendlyNames { get { return false; } }

		/// <summary>
		/// Clones under the current Name by passing it to the Clone overload that takes a name.
		/// </summary>
		public override DataSourceInfo Clone()
		{
			return Clone( Name );
		}

		public override bool Equals(object obj)
		{
			// Requires the exact same runtime type, so two different subclasses are never equal
			// even with identical settings.
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}
			NavDataSourceInfoBase other = (NavDataSourceInfoBase)obj;
			if (!base.Equals(other))
			{
				return false;
			}
			else if (!((string)ClientPath).IsEquivalentTo(other.ClientPath))
			{
				return false;
			}
			else if (DefaultCompany != other.DefaultCompany)
			{
				return false;
			}
			else if (WindowsAuthentication != other.WindowsAuthentication)
			{
				return false;
			}
			else if (LCID != other.LCID)
			{
				return false;
			}
			else if (DropFormat != other.DropFormat)
			{
				return false;
			}
			else if (WebServiceServer != other.WebServiceServer)
			{
				return false;
			}
			else if (WebServicePort != other.WebServicePort)
			{
				return false;
			}
			else if (WebServiceTimeout != other.WebServiceTimeout)
			{
				return false;
			}
			else if (WebServiceInstance != other.WebServiceInstance)
			{
				return false;
			}
			else if (WebServiceUsesSsl != other.WebServiceUsesSsl)
			{
				return false;
			}
			else if (KeyAlgorithm != other.KeyAlgorithm)
			{
				return false;
			}
			else if (DrilldownType != other.DrilldownType)
			{
				return false;
			}
			else if (UserId != other.UserId)
			{
				return false;
			}
			else if (Password != other.Password)
			{
				return false;
			}
			else if (UseSoapEnabled != other.UseSoapEnabled)
			{
				return false;
			}
			else if (UseOdataEnabled != other.UseOdataEnabled)
			{
				return false;
			}
			else if (SqlAuthenticationMethodType != other.SqlAuthenticationMethodType)
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		public override int GetHashCode()
		{
			const int c_prime = 0;
			// Combines the base hash and the setting hashes with XOR, so the result does not
			// depend on the order of the terms.
			return c_prime ^
				base.GetHashCode() ^
				DefaultCompany.GetHashCode() ^
				WindowsAuthentication.GetHashCode() ^
				LCID.GetHashCode() ^
				DropFormat.GetHashCode() ^
				WebServiceServer.GetHashCode() ^
				WebServicePort.GetHashCode() ^
				WebServiceInstance.GetHashCode() ^
				WebServiceTimeout ^
				WebServiceUsesSsl.GetHashCode() ^
				ClientDirectory.GetHashCode() ^
				KeyAlgorithm.GetHashCode() ^
				DrilldownType.GetHashCode() ^
				UserId.GetHashCode() ^
				Password.GetHashCode() ^
				UseSoapEnabled.GetHashCode() ^
				UseOdataEnabled.GetHashCode() ^
				SqlAuthenticationMethodType.GetHashCode();
		}

		protected override void LoadDefaultValues()
		{
			// Base defaults are applied first so these assignments take precedence; each goes
			// through its setter and raises a change event when it alters the value.
			base.LoadDefaultValues();
			WindowsAuthentication = true;
			SqlAuthenticationMethodType = SqlAuthenticationMethod.NotSpecified;
			LCID = 0;
			DropFormat = NavSchemaObjectDropFormat.Caption;
			WebServiceServer = string.Empty;
			WebServicePort = 7047;
			WebServiceInstance = "DynamicsNAV";
			WebServiceTimeout = 300;
			WebServiceUsesSsl = false;
			KeyAlgorithm = NavKeyAlgorithm.PrioritizeLeft;
			// The stored default is ClassicClient, but in express modes the DrilldownType getter
			// still returns Grid.
			DrilldownType = NavDrilldownType.ClassicClient;
			// Leaving the path empty makes the next ClientPath read call
			// GetClientInstallationPath.
			ClientPath = string.Empty;
			DefaultCompany = string.Empty;
			UserId = string.Empty;
			Password = string.Empty;
			UseSoapEnabled = true;
			UseOdataEnabled = false;
		}

		/// <summary>
		/// Maps the two Navision SQL data source types to their BusinessCentral counterparts; any
		/// other type is left unchanged.
		/// </summary>
		public virtual void SetBusinessCentralType()
		{
			if (Type == DataSourceType.NavisionSqlMultitenant)
			{
				Type = DataSourceType.BusinessCentralSqlMultitenant;
			}
			else if (Type == DataSourceType.NavisionSql)
			{
				Type = DataSourceType.BusinessCentralSql;
			}
		}

		#endregion

		#region Upgrade Methods

		protected virtual object ConvertUseGridDrilldownToDrilldownType( object previousValue )
		{
			return ((bool)previousValue) ? NavDrilldownType.Grid : NavDrilldownType.ClassicClient;
		}

		/// <summary>
		/// Upgrade converter for the old ClientDirectory setting; the previous value is kept as the
		/// new client path.
		/// </summary>
		protected virtual object ConvertClientDirectory( object previousValue )
		{
			return previousValue;
		}

		/// <summary>
		/// Called by the ClientPath getter whenever the stored path is null or empty, including
		/// right after defaults are loaded.
		/// </summary>
		protected abstract string GetClientInstallationPath();

		#endregion
	}
}
