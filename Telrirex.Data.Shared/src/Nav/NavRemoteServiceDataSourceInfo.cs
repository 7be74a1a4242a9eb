/*
 * Holds the connection settings of a remote-service data source: server, port, authentication
 * type, user credentials, instance, timeout, IIS account and an allowed certificate thumbprint, on
 * top of the drilldown settings it inherits. Each setting is a data-contract SettingValue field
 * behind a property. The property's getter substitutes a default for a null field, and its setter
 * raises a change notification only when the value differs. LoadDefaultValues assigns the same
 * defaults explicitly after the base defaults. Clone goes through the copy constructor, and Equals
 * and GetHashCode extend the base result with every setting.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Attributes;

namespace Telrirex.Data.Shared.Nav
{
  [Obfuscation(Exclude = true)]
  [DataContract]
  internal class NavRemoteServiceDataSourceInfo : NavRtcDataSourceInfo, IRemoteDataSourceInfo,
    INavUserAuthenticationTypeInfo
  {
    [DataMember]
    private SettingValue<string> myServer;

    [DataMember]
    private SettingValue<int> myPort;

    [DataMember]
    private SettingValue<NavRemoteServiceAuthenticationType> myAuthenticationType;

    [DataMember]
    private SettingValue<string> myNavUserId;

    [DataMember]
    private SettingValue<string> myNavPassword;

    [DataMember]
    private SettingValue<int> myTimeout;

    [DataMember]
    private SettingValue<string> myCustomerId;

    [DataMember]
    private SettingValue<string> myIisUserName;

    [DataMember]
    private SettingValue<string> myIisUserPassword;

    [DataMember]
    private SettingValue<string> myIisUserDomain;

    /// <summary>
    /// Not marked DataMember, so it is outside the data contract and holds nothing from stored
    /// settings.
    /// </summary>
    private Dictionary<string, bool> myTemporaryCertificates;

    [DataMember]
    private SettingValue<string> myAllowedCertificateThumbprint;

    [SerializeAttribute]
    [DefaultScope(SettingScope.Machine, SettingScope.User)]
    public SettingValue<string> Server
    {
      // A null field, such as one left unset by the constructors or by data-contract
      // deserialization, is replaced with an empty string on first read instead of being returned
      // as null.
      get
      {
        if (myServer == null)
        {
          myServer = string.Empty;
        }

        return myServer;
      }
      set
      {
        // The SettingValue inequality operator decides whether anything changed; only then is the
        // field replaced and "Server" reported, so assigning an equal value raises no event.
        if (myServer != value)
        {
          myServer = value;
          OnPropertyChanged("Server");
        }
      }
    }

    [SerializeAttribute]
    [DefaultScope(SettingScope.Machine, SettingScope.User)]
    public SettingValue<int> Port
    {
      get
      {
        if (myPort == null)
        {
          // 443 is also the port LoadDefaultValues assigns, so a lazily defaulted port and a reset
          // port agree.
          myPort = 443;
        }

        return myPort;
      }
      set
      {
        if (myPort != value)
        {
          myPort = value;
          OnPropertyChanged("Port");
        }
      }
    }

    [SerializeAttribute]
    [DefaultScope(SettingScope.Machine, SettingScope.User)]
    public SettingValue<NavRemoteServiceAuthenticationType> AuthenticationType
    {
      get
      {
        // WindowsCurrentUser is handled like an unset value: the first read rewrites the stored
        // field to WindowsOtherUser, so this getter does not hand out WindowsCurrentUser even when
        // it was assigned.
        if (myAuthenticationType == null || myAuthenticationType == NavRemoteServiceAuthenticationType.WindowsCurrentUser)
        {
          myAuthenticationType = NavRemoteServiceAuthenticationType.WindowsOtherUser;
        }

        return myAuthenticationType;
      }
      set
      {
        if (myAuthenticationType != value)
        {
          myAuthenticationType = value;
          OnPropertyChanged("AuthenticationType");
        }
      }
    }

    [SerializeAttribute]
    [Encrypt]
    [DefaultScope(SettingScope.Machine)]
    public SettingValue<string> NavUserId
    {
      get
      {
        if (myNavUserId == null)
        {
          myNavUserId = string.Empty;
        }

        return myNavUserId;
      }
      set
      {
        if (myNavUserId != value)
        {
          myNavUserId = value;
          OnPropertyChanged("NavUserId");
        }
      }
    }

    [SerializeAttribute]
    [Encrypt]
    [DefaultScope(SettingScope.Machine)]
    public SettingValue<string> NavPassword
    {
      get
      {
        if (myNavPassword == null)
        {
          myNavPassword = string.Empty;
        }

        return myNavPassword;
      }
      set
      {
        if (myNavPassword != value)
        {
          myNavPassword = value;
          OnPropertyChanged("NavPassword");
        }
      }
    }

    [SerializeAttribute]
    [DefaultScope(SettingScope.Machine, SettingScope.User)]
    public SettingValue<string> Instance
    {
      get
      {
        // Instance is stored in myCustomerId, while the change notification uses the name
        // "Instance".
        if (myCustomerId == null)
        {
          myCustomerId = string.Empty;
        }

        return myCustomerId;
      }
      set
      {
        if (myCustomerId != value)
        {
          myCustomerId = value;
          OnPropertyChanged("Instance");
        }
      }
    }

    [SerializeAttribute]
    [DefaultScope(SettingScope.Machine, SettingScope.Machine)]
    public SettingValue<int> Timeout
    {
      get
      {
        if (myTimeout == null)
        {
          // 30 matches the timeout LoadDefaultValues assigns.
          myTimeout = 30;
        }

        return myTimeout;
      }
      set
      {
        if (myTimeout != value)
        {
          myTimeout = value;
          OnPropertyChanged("Timeout");
        }
      }
    }

    [SerializeAttribute]
    [Encrypt]
    [DefaultScope(SettingScope.Machine)]
    public SettingValue<string> IisUserName
    {
      get
      {
        if (myIisUserName == null)
        {
          myIisUserName = string.Empty;
        }

        return myIisUserName;
      }
      set
      {
        if (myIisUserName != value)
        {
          myIisUserName = value;
          OnPropertyChanged("IisUserName");
        }
      }
    }

    [SerializeAttribute]
    [Encrypt]
    [DefaultScope(SettingScope.Machine)]
    public SettingValue<string> IisUserPassword
    {
      get
      {
        if (myIisUserPassword == null)
        {
          myIisUserPassword = string.Empty;
        }

        return myIisUserPassword;
      }
      set
      {
        if (myIisUserPassword != value)
        {
          myIisUserPassword = value;
          OnPropertyChanged("IisUserPassword");
        }
      }
    }

    [SerializeAttribute]
    [Encrypt]
    [DefaultScope(SettingScope.Machine)]
    public SettingValue<string> IisUserDomain
    {
      get
      {
        if (myIisUserDomain == null)
        {
          myIisUserDomain = string.Empty;
        }

        return myIisUserDomain;
      }
      set
      {
        if (myIisUserDomain != value)
        {
          myIisUserDomain = value;
          OnPropertyChanged("IisUserDomain");
        }
      }
    }

    public Dictionary<string, bool> TemporaryCertificates
    {
      // Created on first access and kept for the life of this instance, so callers can add entries
      // without a null check.
      get { return myTemporaryCertificates ?? (myTemporaryCertificates = new Dictionary<string, bool>()); }
    }

    [SerializeAttribute]
    [DefaultScope(SettingScope.Machine, SettingScope.User)]
    public SettingValue<string> AllowedCertificateThumbprint
    {
      get
      {
        if (myAllowedCertificateThumbprint == null)
        {
          myAllowedCertificateThumbprint = string.Empty;
        }

        return myAllowedCertificateThumbprint;
      }
      set
      {
        if (myAllowedCertificateThumbprint != value)
        {
          myAllowedCertificateThumbprint = value;
          OnPropertyChanged("AllowedCertificateThumbprint");
        }
      }
    }

    /// <summary>
    /// Tags the new data source as DataSourceType.NavisionRemoteDataService; no field is set here,
    /// so the getters supply defaults when the settings are first read.
    /// </summary>
    public NavRemoteServiceDataSourceInfo(string name, bool isShared = false)
      : base(name, DataSourceType.NavisionRemoteDataService, isShared)
    {
    }

    /// <summary>
    /// The base constructor copies the inherited settings first. Reading copyFrom's properties goes
    /// through their getters, so a null field there arrives here as its default, and each
    /// assignment passes through a setter that raises a change event where it sees a difference.
    /// </summary>
    public NavRemoteServiceDataSourceInfo(string name, NavRemoteServiceDataSourceInfo copyFrom)
      : base(name, copyFrom)
    {
      Server = copyFrom.Server.Clone();
      Port = copyFrom.Port.Clone();
      AuthenticationType = copyFrom.AuthenticationType.Clone();
      NavUserId = copyFrom.NavUserId.Clone();
      NavPassword = copyFrom.NavPassword.Clone();
      Timeout = copyFrom.Timeout.Clone();
      Instance = copyFrom.Instance.Clone();
      IisUserName = copyFrom.IisUserName.Clone();
      IisUserPassword = copyFrom.IisUserPassword.Clone();
      IisUserDomain = copyFrom.IisUserDomain.Clone();

      // Like the settings above, this setting is cloned.
      AllowedCertificateThumbprint = copyFrom.AllowedCertificateThumbprint.Clone();
    }

    /// <summary>
    /// Builds the instance from stored DataSourceSettings through the base; no field of this class
    /// is set here.
    /// </summary>
    public NavRemoteServiceDataSourceInfo(DataSourceSettings settings)
      : base(settings)
    {
    }


    public override bool FlowFieldsAlwaysCalculated
    {
      get { return true; }
    }

    public override Encoding BinaryTextEncoding
    {
      get { return Encoding.UTF8; }
    }

    public override DataSourceInfo Clone(string name)
    {
      // The copy keeps every setting of this instance but takes the given name.
      return new NavRemoteServiceDataSourceInfo(name, this);
    }

    protected override void LoadDefaultValues()
    {
      // The base defaults load first; each value below then goes through its setter and raises a
      // change event where it differs from the current one.
      base.LoadDefaultValues();
      Server = string.Empty;
      Port = 443;
      AuthenticationType = NavRemoteServiceAuthenticationType.WindowsOtherUser;
      NavUserId = string.Empty;
      NavPassword = string.Empty;
      Timeout = 30;
      Instance = string.Empty;
      AllowedCertificateThumbprint = string.Empty;
    }

    public override bool Equals(object obj)
    {
      // Requiring the exact runtime type means an instance of a derived type is never equal to one
      // of this type, even with identical settings.
      if (obj == null || GetType() != obj.GetType())
      {
        return false;
      }

      var info = (NavRemoteServiceDataSourceInfo) obj;
      if (!base.Equals(info))
      {
        return false;
      }

      if (!((string) Server).IsEquivalentTo(info.Server))
      {
        return false;
      }

      // Port, AuthenticationType and Timeout are compared by their underlying Value rather than by
      // the SettingValue wrappers.
      if (Port.Value != info.Port.Value)
      {
        return false;
      }

      if (AuthenticationType.Value != info.AuthenticationType.Value)
      {
        return false;
      }

      if (!((string) NavUserId).IsEquivalentTo(info.NavUserId))
      {
        return false;
      }

      // The password is compared with string.Equals, which is ordinal and case-sensitive: "Pass"
      // and "pass" make two otherwise equal objects unequal.
      if (!((string) NavPassword).Equals((string) info.NavPassword))
      {
        return false;
      }

      // Instance values are compared with string inequality, an exact ordinal match, unlike the
      // server and user settings above.
      if (Instance.Value != info.Instance.Value)
      {
        return false;
      }

      if (Timeout.Value != info.Timeout.Value)
      {
        return false;
      }

      if (!((string) IisUserName).IsEquivalentTo(info.IisUserName))
      {
        return false;
      }

      if (!((string) IisUserPassword).IsEquivalentTo(info.IisUserPassword))
      {
        return false;
      }

      if (!((string) IisUserDomain).IsEquivalentTo(info.IisUserDomain))
      {
        return false;
      }

      if (!((string) AllowedCertificateThumbprint).IsEquivalentTo(info.AllowedCertificateThumbprint))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Sums the base hash and each setting's hash. In the default unchecked context the sum wraps
    /// on overflow instead of throwing. Settings that Equals compares with IsEquivalentTo are hashed
    /// ignoring case, so equal objects hash alike.
    /// </summary>
    public override int GetHashCode()
    {
      return base.GetHashCode()
        + StringComparer.CurrentCultureIgnoreCase.GetHashCode((string) Server ?? string.Empty)
        + ((object) Port).GetHashCode()
        + ((object) AuthenticationType).GetHashCode()
        + StringComparer.CurrentCultureIgnoreCase.GetHashCode((string) NavUserId ?? string.Empty)
        + ((object) NavPassword).GetHashCode()
        + ((object) Instance).GetHashCode()
        + ((object) Timeout).GetHashCode()
        + StringComparer.CurrentCultureIgnoreCase.GetHashCode((string) IisUserName ?? string.Empty)
        + StringComparer.CurrentCultureIgnoreCase.GetHashCode((string) IisUserPassword ?? string.Empty)
        + StringComparer.CurrentCultureIgnoreCase.GetHashCode((string) IisUserDomain ?? string.Empty)
        + StringComparer.CurrentCultureIgnoreCase.GetHashCode((string) AllowedCertificateThumbprint ?? string.Empty);
    }
  }
}
