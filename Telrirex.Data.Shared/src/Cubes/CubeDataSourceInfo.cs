/*
 * Holds the persisted settings of a cube data source: server, database, authentication details and
 * two query options. Each setting is stored as a SettingValue and raises a property change
 * notification when set to a different value. Several getters create a default on first read,
 * while the others stay null until assigned, which LoadDefaultValues does for all of them. Derived
 * properties read the server address and authentication type to decide on impersonation and on
 * whether credentials belong in the connection string. Clone copies every setting, and Equals and
 * GetHashCode cover all of them except WindowsAuthentication.
 */
using System;
using System.Reflection;
using GartaDex;
using GartaDex.Attributes;
using Telrirex.Services.Shared.Models;
using Microsoft.Data.SqlClient;
using static GartaDex.SettingScope;

namespace Telrirex.Data.Shared.Cubes;

[Obfuscation(Exclude = true)]
internal class CubeDataSourceInfo : DataSourceInfo, IAuthenticationTypeInfo<CubeAuthenticationType>, IAuthenticationInfo
{

#region Constants

    /// <summary>
    /// Server prefixes are matched after trimming and without regard to case under the current
    /// culture.
    /// </summary>
    private const string AzureAnalysisServicesPrefix = "asazure://";

	private const string HttpPrefix = "http://";

	private const string HttpsPrefix = "https://";

#endregion

#region Fields

    /// <summary>
    /// Backing fields start null. Getters that use ?? create their default on first read through
    /// implicit conversion from the raw value to SettingValue.
    /// </summary>
    private SettingValue<string> myServer;

    private SettingValue<string> myDatabase;

    private SettingValue<CubeAuthenticationType> myAuthenticationType;

    private SettingValue<string> myDomain;

    private SettingValue<bool> myWindowsAuthentication;

    private SettingValue<string> myUserId;

    private SettingValue<string> myPassword;

    private SettingValue<bool> myLookupSelectsValueKeys;

    private SettingValue<int> myPivotTableDrilldownLimit;

    private SettingValue<SqlAuthenticationMethod> mySqlAuthenticationMethod;

#endregion

#region Properties

    [Serialize]
    [DefaultScope(SettingScope.User, SettingScope.Shared)]
    public SettingValue<string> Server
    {
        get
        {
            return myServer ?? (myServer = string.Empty);
        }
        // The change is signalled before the field is updated, so a listener that reads Server
        // during the notification sees the old value.
        set
        {
            if (myServer != value)
            {
                OnPropertyChanged("Server");
            }
            myServer = value;
        }
    }

    [Serialize]
    [DefaultScope(SettingScope.User, SettingScope.Shared)]
    public SettingValue<string> Database
    {
        get
        {
            return myDatabase ?? (myDatabase = string.Empty);
        }
        set
        {
            if (myDatabase != value)
            {
                OnPropertyChanged("Database");
            }
            myDatabase = value;
        }
    }

    [Serialize]
    [DefaultScope(SettingScope.User)]
    public SettingValue<CubeAuthenticationType> AuthenticationType
    {
        get
        {
            return myAuthenticationType ?? (myAuthenticationType = CubeAuthenticationType.WindowsCurrentUser);
        }
        // Unlike the other setters, this one assigns before notifying and skips the assignment
        // entirely when the value is unchanged.
        set
        {
            if (myAuthenticationType != value)
            {
                myAuthenticationType = value;
                OnPropertyChanged("AuthenticationType");
            }
        }
    }

    [Serialize]
    [DefaultScope(SettingScope.User)]
    public SettingValue<bool> WindowsAuthentication
    {
        get
        {
            return myWindowsAuthentication;
        }
        set
        {
            if (myWindowsAuthentication != value)
            {
                OnPropertyChanged("WindowsAuthentication");
            }
            myWindowsAuthentication = value;
        }
    }

    [Serialize]
    [DefaultScope(SettingScope.User)]
    public virtual SettingValue<SqlAuthenticationMethod> SqlAuthenticationMethodType
    {
        get
        {
            return mySqlAuthenticationMethod;
        }
        set
        {
            if (mySqlAuthenticationMethod != value)
            {
                OnPropertyChanged("SqlAuthenticationMethodType");
            }
            mySqlAuthenticationMethod = value;
        }
    }

    [Serialize]
    [Encrypt]
    [DefaultScope(SettingScope.User)]
    public SettingValue<string> Domain
    {
        get
        {
            return myDomain ?? (myDomain = string.Empty);
        }
        set
        {
            if (myDomain != value)
            {
                OnPropertyChanged("Domain");
            }
            myDomain = value;
        }
    }

    [Serialize]
    [Encrypt]
    [DefaultScope(SettingScope.User)]
    public SettingValue<string> UserId
    {
        get
        {
            return myUserId;
        }
        set
        {
            if (myUserId != value)
            {
                OnPropertyChanged("UserId");
            }
            myUserId = value;
        }
    }

    [Serialize]
    [Encrypt]
    [DefaultScope(SettingScope.User)]
    public SettingValue<string> Password
    {
        get
        {
            return myPassword;
        }
        set
        {
            if (myPassword != value)
            {
                OnPropertyChanged("Password");
            }
            myPassword = value;
        }
    }

    [Serialize]
    [DefaultScope(SettingScope.User)]
    public SettingValue<bool> LookupSelectsValueKeys
    {
        get
        {
            return myLookupSelectsValueKeys;
        }
        set
        {
            if (myLookupSelectsValueKeys != value)
            {
                OnPropertyChanged("LookupSelectsValueKeys");
            }
            myLookupSelectsValueKeys = value;
        }
    }

    [Serialize]
    [DefaultScope(SettingScope.User)]
    public SettingValue<int> PivotTableDrilldownLimit
    {
        get
        {
            // Falls back to 1000, the same limit that LoadDefaultValues sets.
            return myPivotTableDrilldownLimit ?? (myPivotTableDrilldownLimit = 1000);
        }
        set
        {
            if (myPivotTableDrilldownLimit != value)
            {
                OnPropertyChanged("PivotTableDrilldownLimit");
            }
            myPivotTableDrilldownLimit = value;
        }
    }

    public override bool SupportsFriendlyNames => false;

    public override bool SupportsCubeValues => true;

    public override bool SupportsLimitPercentage => true;

    public override bool SupportsSubQueries => false;

    public override bool SupportsBinaryQueries => false;

    public override bool SupportsCountQueries => false;

    public override bool SupportsCaptionQueries => false;

    public override bool SupportsLinks => false;

    public override bool SupportsFormulaFields => false;

    /// <summary>
    /// Impersonation applies only to WindowsCurrentUser, and then only when IsRunningInServiceTier
    /// is true; every other authentication type gives false.
    /// </summary>
    public override bool ShouldImpersonate
    {
        get
        {
            if (AuthenticationType.Value == CubeAuthenticationType.WindowsCurrentUser)
            {
                return IsRunningInServiceTier;
            }
            return false;
        }
    }

	public bool IsAzureAnalysisServices
	{
		get
		{
			return Server.Value.Trim().StartsWith(AzureAnalysisServicesPrefix, StringComparison.CurrentCultureIgnoreCase);
		}
	}

	public bool IsHttpServer
	{
		get
		{
			if (!Server.Value.Trim().StartsWith(HttpPrefix, StringComparison.CurrentCultureIgnoreCase))
			{
				return Server.Value.Trim().StartsWith(HttpsPrefix, StringComparison.CurrentCultureIgnoreCase);
			}
			return true;
		}
	}

    /// <summary>
    /// Credentials are included only for WindowsOtherUser, and then only when the server is reached
    /// over HTTP or HTTPS or is Azure Analysis Services. A plain server name with WindowsOtherUser
    /// gives false.
    /// </summary>
    public bool IncludeCredentialsInConnectionString
    {
        get
        {
            if (AuthenticationType.Value == CubeAuthenticationType.WindowsOtherUser)
            {
                if (!IsHttpServer)
                {
                    return IsAzureAnalysisServices;
                }
                return true;
            }
            return false;
        }
    }

#endregion

#region Construction

    public CubeDataSourceInfo(string name, bool isShared = false)
        : base(name, DataSourceType.Cube, isShared)
    {
    }

    public CubeDataSourceInfo(DataSourceSettings settings)
        : base(settings)
    {
    }

    /// <summary>
    /// This constructor is used by Clone. It runs after the base copy and passes each setting
    /// through its own Clone method before assigning it through the property setters, so the new
    /// instance's change notifications fire here.
    /// </summary>
    private CubeDataSourceInfo(string name, CubeDataSourceInfo copyFrom)
        : base(name, copyFrom)
    {
        Server = copyFrom.Server.Clone();
        Database = copyFrom.Database.Clone();
        AuthenticationType = copyFrom.AuthenticationType.Clone();
        WindowsAuthentication = copyFrom.WindowsAuthentication.Clone();
        Domain = copyFrom.Domain.Clone();
        UserId = copyFrom.UserId.Clone();
        Password = copyFrom.Password.Clone();
        LookupSelectsValueKeys = copyFrom.LookupSelectsValueKeys.Clone();
        PivotTableDrilldownLimit = copyFrom.PivotTableDrilldownLimit.Clone();
        SqlAuthenticationMethodType = copyFrom.SqlAuthenticationMethodType.Clone();
    }

    /// <summary>
    /// Cloning without a name reuses the current Name.
    /// </summary>
    public override DataSourceInfo Clone() => Clone(Name);

	public override DataSourceInfo Clone(string name) => new CubeDataSourceInfo(name, this);

#endregion

#region Comparison

    /// <summary>
    /// Requires the exact same runtime type, so an instance of a derived class never equals a plain
    /// CubeDataSourceInfo. After the base comparison, the settings are compared in turn, and the
    /// first difference returns false.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }

        CubeDataSourceInfo cubeInfo = (CubeDataSourceInfo)obj;
        if (!base.Equals(cubeInfo))
        {
	        return false;
        }

        if (!Server.Equals(cubeInfo.Server))
        {
	        return false;
        }

        if (!Database.Equals(cubeInfo.Database))
        {
	        return false;
        }

        if (!AuthenticationType.Equals(cubeInfo.AuthenticationType))
        {
	        return false;
        }

        if (!Domain.Equals(cubeInfo.Domain))
        {
	        return false;
        }

        if (!UserId.Equals(cubeInfo.UserId))
        {
	        return false;
        }

        if (!Password.Equals(cubeInfo.Password))
        {
	        return false;
        }

        if (!LookupSelectsValueKeys.Equals(cubeInfo.LookupSelectsValueKeys))
        {
	        return false;
        }

        if (!PivotTableDrilldownLimit.Equals(cubeInfo.PivotTableDrilldownLimit))
        {
	        return false;
        }

        if (!SqlAuthenticationMethodType.Equals(cubeInfo.SqlAuthenticationMethodType))
        {
	        return false;
        }

        return true;
    }

    /// <summary>
    /// XORs the base hash with the hash of each setting that Equals compares, so instances that are
    /// equal also hash alike.
    /// </summary>
    public override int GetHashCode()
    {
	    var hash = 0 ^ base.GetHashCode();
	    hash ^= Server.GetHashCode();
	    hash ^= Database.GetHashCode();
	    hash ^= AuthenticationType.GetHashCode();
	    hash ^= Domain.GetHashCode();
	    hash ^= UserId.GetHashCode();
	    hash ^= Password.GetHashCode();
	    hash ^= LookupSelectsValueKeys.GetHashCode();
	    hash ^= PivotTableDrilldownLimit.GetHashCode();
	    hash ^= SqlAuthenticationMethodType.GetHashCode();
	    return hash;
    }

#endregion

#region Default Values

    /// <summary>
    /// Resets every setting after the base defaults, including those whose getters have no
    /// fallback. WindowsAuthentication starts as true, alongside the WindowsCurrentUser
    /// authentication type.
    /// </summary>
    protected override void LoadDefaultValues()
    {
        base.LoadDefaultValues();
        Server = string.Empty;
        Database = string.Empty;
        AuthenticationType = CubeAuthenticationType.WindowsCurrentUser;
        SqlAuthenticationMethodType = SqlAuthenticationMethod.NotSpecified;
        WindowsAuthentication = true;
        Domain = string.Empty;
        UserId = string.Empty;
        Password = string.Empty;
        LookupSelectsValueKeys = false;
        PivotTableDrilldownLimit = 1000;
    }

#endregion

}
