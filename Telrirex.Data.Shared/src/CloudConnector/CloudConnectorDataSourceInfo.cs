/*
 * Holds the settings for a cloud connector data source as string SettingValue fields on top of the
 * ADO data source settings. Each getter stores a default the first time it is read unset, so reads
 * never return null. Copies go through Clone, which uses the protected copy constructor to clone
 * each setting. Equality and hashing cover the base settings plus HostName and PortNumber.
 * LoadDefaultValues runs the base defaults before resetting host and port.
 */
using System.Reflection;
using Telrirex.Data.Shared.Ado;
using GartaDex;
using GartaDex.Attributes;
using Telrirex.Services.Shared.Models;
using static GartaDex.SettingScope;

namespace Telrirex.Data.Shared.CloudConnector;

/// <summary>
/// Settings for a cloud connector source; adds host name and port on top of the ADO data source
/// settings.
/// </summary>
[Obfuscation(Exclude = true)]
internal class CloudConnectorDataSourceInfo : AdoDataSourceInfo
{

#region Fields

    /// <summary>
    /// Each field stays null until its property is assigned or first read; the getter then stores a
    /// default in the field.
    /// </summary>
    private SettingValue<string> myServer;

    private SettingValue<string> myUserId;

    private SettingValue<string> myPassword;

    private SettingValue<string> myDomain;

    private SettingValue<string> myDatabase;

    private SettingValue<string> myPortNumber;

    private SettingValue<string> myHostName;

#endregion

#region Properties

    /// <summary>
    /// Server and Database list both User and Shared scopes, while the other settings list User
    /// only.
    /// </summary>
    [Serialize]
    [DefaultScope(SettingScope.User, SettingScope.Shared)]
    public SettingValue<string> Server
    {
        get
        {
            // Reading has a side effect: an unset field is filled with an empty value converted
            // from string.Empty, so later reads return that same stored instance.
            return myServer ?? (myServer = string.Empty);
        }
        set
        {
            if (myServer != value)
            {
                // The notification is raised before the field is assigned, so a handler that reads
                // Server during it still sees the old value.
                OnPropertyChanged("Server");
            }
            myServer = value;
        }
    }

    /// <summary>
    /// UserId, Password and Domain are the only settings here marked Encrypt.
    /// </summary>
    [Serialize]
    [Encrypt]
    [DefaultScope(SettingScope.User)]
    public SettingValue<string> UserId
    {
        get
        {
            return myUserId ?? (myUserId = string.Empty);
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
            return myPassword ?? (myPassword = string.Empty);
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
    [Encrypt]
    [DefaultScope(SettingScope.User, SettingScope.User)]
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
                // Assigned only when it differs, and before notifying, unlike the other setters in
                // this class.
                myDomain = value;
                OnPropertyChanged("Domain");
            }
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
    public SettingValue<string> PortNumber
    {
        get
        {
            // Port is stored as text and defaults to "443" when unset, matching LoadDefaultValues.
            return myPortNumber ?? (myPortNumber = "443");
        }
        set
        {
            if (myPortNumber != value)
            {
                OnPropertyChanged("PortNumber");
            }
            myPortNumber = value;
        }
    }

    [Serialize]
    [DefaultScope(SettingScope.User)]
    public SettingValue<string> HostName
    {
        get
        {
            return myHostName ?? (myHostName = string.Empty);
        }
        set
        {
            if (myHostName != value)
            {
                OnPropertyChanged("HostName");
            }
            myHostName = value;
        }
    }

#endregion

#region Construction

    public CloudConnectorDataSourceInfo(string name, bool isShared = false)
        : base(name, DataSourceType.CloudConnector, isShared)
    {
    }

    public CloudConnectorDataSourceInfo(DataSourceSettings settings)
        : base(settings)
    {
    }

    /// <summary>
    /// Protected so a derived connector type can reuse the setting-by-setting copy.
    /// </summary>
    protected CloudConnectorDataSourceInfo(string name, CloudConnectorDataSourceInfo copyFrom)
        : base(name, copyFrom)
    {
        // The properties are assigned rather than the fields, so each copy can raise a change
        // notification. Reading copyFrom's getters also fills any unset source field with its
        // default, so Clone is never called on null.
        Server = copyFrom.Server.Clone();
        UserId = copyFrom.UserId.Clone();
        Password = copyFrom.Password.Clone();
        Domain = copyFrom.Domain.Clone();
        Database = copyFrom.Database.Clone();
        HostName = copyFrom.HostName.Clone();
        PortNumber = copyFrom.PortNumber.Clone();
    }

    /// <summary>
    /// Keeps the current Name; the overload below takes a new name and builds the copy through the
    /// protected copy constructor.
    /// </summary>
    public override DataSourceInfo Clone() => Clone(Name);

	public override DataSourceInfo Clone(string name) => new CloudConnectorDataSourceInfo(name, this);

#endregion

#region Comparison

    public override bool Equals(object obj)
    {
        // The exact runtime type must match, so an instance of a derived type never equals an
        // instance of this class.
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }

        var info = (CloudConnectorDataSourceInfo)obj;
        // Only HostName and PortNumber are compared here besides the base settings; Server,
        // UserId, Password, Domain and Database are not part of equality.
        return base.Equals(info) && HostName.Equals(info.HostName) && PortNumber.Equals(info.PortNumber);
    }

    /// <summary>
    /// Hashes the same fields Equals compares, keeping equal objects' hashes equal.
    /// </summary>
    public override int GetHashCode() => 0 ^ base.GetHashCode() ^ HostName.GetHashCode() ^ PortNumber.GetHashCode();

#endregion

#region Default Values

    /// <summary>
    /// Base defaults load first, then HostName and PortNumber are reset. Server, UserId, Password,
    /// Domain and Database are not reset here; while unset, their getters supply an empty value
    /// when first read.
    /// </summary>
    protected override void LoadDefaultValues()
    {
        base.LoadDefaultValues();
        HostName = string.Empty;
        // Stored as text, not a number, so it has the same form as the getter's fallback.
        PortNumber = "443";
    }

#endregion

}
