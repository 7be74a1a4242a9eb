/*
 * Serves as the abstract base for data-source settings that add drilldown targets: a drilldown
 * server, a port and an instance path for each of two client kinds, an SSL flag, a region format
 * and an encrypted domain. Each setting is a data-contract SettingValue field behind a property
 * that raises a change notification when a new value differs. LoadDefaultValues fills these
 * settings and a few inherited ones, and Equals and GetHashCode extend the base comparison with
 * them. GetClientInstallationPath looks for a locally installed client folder, first through a
 * registry command and then by scanning a local application folder.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Attributes;
using Microsoft.Win32;

namespace Telrirex.Data.Shared.Nav
{
  [Obfuscation(Exclude = true)]
  [DataContract]
  internal abstract class NavRtcDataSourceInfo : NavDataSourceInfoBase
  {
    [DataMember]
    private SettingValue<string> myDrilldownServer;

    [DataMember]
    private SettingValue<int> myRoleTailoredClientDrilldownPort;

    [DataMember]
    private SettingValue<bool> myDrilldownUsesSsl;

    [DataMember]
    private SettingValue<int> myWebClientDrilldownPort;

    [DataMember]
    private SettingValue<string> myWebClientDrilldownInstance;

    [DataMember]
    private SettingValue<string> myWebClientDrilldownRegionFormat;

    [DataMember]
    private SettingValue<string> myRoleTailoredClientInstance;

    [DataMember]
    private SettingValue<string> myDomain;

    [SerializeAttribute]
    [DefaultScope(SettingScope.Machine, SettingScope.User)]
    public SettingValue<string> DrilldownServer
    {
      // Unlike the getters of WebClientDrilldownRegionFormat and Domain, this one does not default
      // a null field, so it returns null until LoadDefaultValues or the copy constructor sets a
      // value.
      get { return myDrilldownServer; }
      set
      {
        // The event is raised before the field is assigned, so a handler that reads
        // DrilldownServer during it sees the old value; the same order holds in the other setters
        // written this way, and the field is assigned even when the values are equal.
        if (myDrilldownServer != value)
        {
          OnPropertyChanged("DrilldownServer");
        }

        myDrilldownServer = value;
      }
    }

    [SerializeAttribute]
    [DefaultScope(SettingScope.Machine, SettingScope.User)]
    public SettingValue<int> RoleTailoredClientDrilldownPort
    {
      get { return myRoleTailoredClientDrilldownPort; }
      set
      {
        if (myRoleTailoredClientDrilldownPort != value)
        {
          OnPropertyChanged("RoleTailoredClientDrilldownPort");
        }

        myRoleTailoredClientDrilldownPort = value;
      }
    }

    [SerializeAttribute]
    [DefaultScope(SettingScope.Machine, SettingScope.User)]
    public SettingValue<bool> DrilldownUsesSsl
    {
      get { return myDrilldownUsesSsl; }
      set
      {
        if (myDrilldownUsesSsl != value)
        {
          OnPropertyChanged("DrilldownUsesSsl");
        }

        myDrilldownUsesSsl = value;
      }
    }

    [SerializeAttribute]
    [DefaultScope(SettingScope.Machine, SettingScope.User)]
    public SettingValue<int> WebClientDrilldownPort
    {
      get { return myWebClientDrilldownPort; }
      set
      {
        if (myWebClientDrilldownPort != value)
        {
          OnPropertyChanged("WebClientDrilldownPort");
        }

        myWebClientDrilldownPort = value;
      }
    }

    [SerializeAttribute]
    [DefaultScope(SettingScope.Machine, SettingScope.User)]
    public SettingValue<string> WebClientDrilldownInstance
    {
      get { return myWebClientDrilldownInstance; }
      set
      {
        if (myWebClientDrilldownInstance != value)
        {
          OnPropertyChanged("WebClientDrilldownInstance");
        }

        myWebClientDrilldownInstance = value;
      }
    }

    [SerializeAttribute]
    [DefaultScope(SettingScope.Machine, SettingScope.User)]
    public SettingValue<string> WebClientDrilldownRegionFormat
    {
      get
      {
        // A null field reads as an empty string rather than null.
        if (myWebClientDrilldownRegionFormat == null)
        {
          myWebClientDrilldownRegionFormat = string.Empty;
        }

        return myWebClientDrilldownRegionFormat;
      }
      set
      {
        if (myWebClientDrilldownRegionFormat != value)
        {
          myWebClientDrilldownRegionFormat = value;
          OnPropertyChanged("WebClientDrilldownRegionFormat");
        }
      }
    }

    [SerializeAttribute]
    [DefaultScope(SettingScope.Machine, SettingScope.User)]
    public SettingValue<string> RoleTailoredClientInstance
    {
      get { return myRoleTailoredClientInstance; }
      set
      {
        if (myRoleTailoredClientInstance != value)
        {
          OnPropertyChanged("RoleTailoredClientInstance");
        }

        myRoleTailoredClientInstance = value;
      }
    }

    [SerializeAttribute]
    [Encrypt]
    [DefaultScope(SettingScope.Machine, SettingScope.User)]
    public SettingValue<string> Domain
    {
      get
      {
        if (myDomain == null)
        {
          myDomain = string.Empty;
        }

        return myDomain;
      }
      set
      {
        if (myDomain != value)
        {
          myDomain = value;
          OnPropertyChanged("Domain");
        }
      }
    }

    /// <summary>
    /// Leaves every field null for derived types to fill.
    /// </summary>
    protected NavRtcDataSourceInfo()
    {
    }

    /// <summary>
    /// Passes name, source type and sharing flag to the base; this class's fields stay null until
    /// set.
    /// </summary>
    protected NavRtcDataSourceInfo(string name, DataSourceType type, bool isShared = false)
      : base(name, type, isShared)
    {
    }

    /// <summary>
    /// After the base copy, each drilldown setting is cloned from copyFrom and assigned through its
    /// setter. The getters of the server, both ports, both instances and the SSL flag return their
    /// fields unchanged, so copyFrom needs those set, for example by LoadDefaultValues, before
    /// Clone is called on them.
    /// </summary>
    protected NavRtcDataSourceInfo(string name, NavRtcDataSourceInfo copyFrom)
      : base(name, copyFrom)
    {
      DrilldownServer = copyFrom.DrilldownServer.Clone();
      RoleTailoredClientDrilldownPort = copyFrom.RoleTailoredClientDrilldownPort.Clone();
      WebClientDrilldownPort = copyFrom.WebClientDrilldownPort.Clone();
      WebClientDrilldownInstance = copyFrom.WebClientDrilldownInstance.Clone();
      DrilldownUsesSsl = copyFrom.DrilldownUsesSsl.Clone();
      RoleTailoredClientInstance = copyFrom.RoleTailoredClientInstance.Clone();
      Domain = copyFrom.Domain.Clone();
      WebClientDrilldownRegionFormat = copyFrom.WebClientDrilldownRegionFormat.Clone();
    }

    protected NavRtcDataSourceInfo(DataSourceSettings settings)
      : base(settings)
    {
    }

    /// <summary>
    /// Returns the folder of the installed client, or an empty string when neither lookup finds
    /// one.
    /// </summary>
    protected override string GetClientInstallationPath()
    {
      var clientPath = string.Empty;
      try
      {
        // Check Classes\DynamicsNAV for ...Shell\Open\Command.
        // If found, parse the "... \microsoft.dynamics.nav.client.exe" "%1" part, and use path
        // 
        // If not found, search the folder
        // %LocalAppData%\Apps\2.0\*\ ... \microsoft.dynamics.nav.client.exe for every file. 
        // For the first file found that has a microsoft.dynamics.nav.client.exe.config in the same 
        // directory, use path

        using (var subKey = Registry.ClassesRoot.OpenSubKey("DYNAMICSNAV"))
        {
          // A missing DYNAMICSNAV key or command key leaves clientPath empty, so the folder scan
          // below runs.
          if (subKey != null)
          {
            using (var runKey = subKey.OpenSubKey(@"Shell\Open\Command"))
            {
              if (runKey != null)
              {
                // The command value has the form <exe path> "%1", where the exe path may be quoted.
                // The lazy group keeps everything before the trailing quoted argument, without the
                // quotes, and only its directory is used. Example:
                // C:\Client\client.exe "%1" gives C:\Client.
                var mo = Regex.Match(Convert.ToString(runKey.GetValue(string.Empty)),
                  "^\"?(?<path>.+?)\"? \"%1\"$");
                if (mo.Success)
                {
                  clientPath = Path.GetDirectoryName(mo.Groups["path"].Value);
                }
              }
            }
          }
        }

        // Runs only when the registry gave no path, which also covers a command value that did not
        // match the pattern.
        if (clientPath == string.Empty)
        {
          // EnumerateFiles yields results lazily across all subfolders, so the loop can stop at
          // the first match without listing the whole tree; a missing Apps\2.0 folder throws and
          // ends in the catch below.
          var exeFiles = Directory.EnumerateFiles(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Apps\2.0"),
            "Microsoft.Dynamics.Nav.Client.exe", SearchOption.AllDirectories);

          foreach (var exe in exeFiles)
          {
            var dir = Path.GetDirectoryName(exe);
            // A folder is accepted only when exactly one matching config file sits beside the
            // executable; executables without it are skipped.
            if (Directory.GetFiles(dir, "Microsoft.Dynamics.Nav.Client.exe.config").Length == 1)
            {
              clientPath = dir;
              break;
            }
          }
        }
      }
      catch
      {
      }

      // Because the catch above absorbs every exception, a failed lookup returns whatever was
      // found before it, usually the empty string.
      return clientPath;
    }

    protected override void LoadDefaultValues()
    {
      // The base defaults load first; the drilldown type, Windows authentication and LCID set
      // below are inherited settings overwritten here.
      base.LoadDefaultValues();
      DrilldownServer = string.Empty;
      RoleTailoredClientDrilldownPort = 7046;
      DrilldownUsesSsl = false;
      WebClientDrilldownPort = 8080;
      WebClientDrilldownInstance = "DynamicsNAV70/WebClient";
      RoleTailoredClientInstance = "DynamicsNAV70";
      DrilldownType = NavDrilldownType.RoleTailoredClient;
      WindowsAuthentication = true;
      // An LCID of 0 counts as unset and takes the current culture's comparison LCID, for example
      // 1033 under en-US; a nonzero value is left as is.
      if (LCID == 0)
      {
        LCID = System.Globalization.CultureInfo.CurrentCulture.CompareInfo.LCID;
      }

      // Sets Value on the object the Domain getter returns, which is created empty if null,
      // instead of assigning a new SettingValue, so the Domain setter and its change event are not
      // involved.
      Domain.Value = string.Empty;
    }

    public override Encoding BinaryTextEncoding
    {
      get { return Encoding.UTF8; }
    }

    public override bool Equals(object obj)
    {
      // The exact runtime type must match before any setting is compared.
      if (obj == null || GetType() != obj.GetType())
      {
        return false;
      }

      var info = (NavRtcDataSourceInfo) obj;
      if (!base.Equals(info))
      {
        return false;
      }

      if (!((string) DrilldownServer).IsEquivalentTo(info.DrilldownServer))
      {
        return false;
      }

      if (!((string) RoleTailoredClientInstance).IsEquivalentTo((string) info.RoleTailoredClientInstance))
      {
        return false;
      }

      // Ports and the SSL flag are compared with the SettingValue inequality operator on the
      // wrappers, not on their Value as the remote-service class does.
      if (RoleTailoredClientDrilldownPort != info.RoleTailoredClientDrilldownPort)
      {
        return false;
      }

      if (!((string) WebClientDrilldownInstance).IsEquivalentTo(info.WebClientDrilldownInstance))
      {
        return false;
      }

      if (WebClientDrilldownPort != info.WebClientDrilldownPort)
      {
        return false;
      }

      if (DrilldownUsesSsl != info.DrilldownUsesSsl)
      {
        return false;
      }

      if (!((string) Domain).IsEquivalentTo(info.Domain))
      {
        return false;
      }

      if (!((string) WebClientDrilldownRegionFormat).IsEquivalentTo(info.WebClientDrilldownRegionFormat))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Combines the base hash with each setting's hash by XOR; the leading 0 does not change the
    /// result. String settings are hashed ignoring case, as Equals compares them.
    /// </summary>
    public override int GetHashCode()
    {
      return 0
        ^ base.GetHashCode()
        ^ StringComparer.CurrentCultureIgnoreCase.GetHashCode((string) DrilldownServer ?? string.Empty)
        ^ ((object) RoleTailoredClientDrilldownPort).GetHashCode()
        ^ ((object) WebClientDrilldownPort).GetHashCode()
        ^ StringComparer.CurrentCultureIgnoreCase.GetHashCode((string) WebClientDrilldownInstance ?? string.Empty)
        ^ ((object) DrilldownUsesSsl).GetHashCode()
        ^ StringComparer.CurrentCultureIgnoreCase.GetHashCode((string) RoleTailoredClientInstance ?? string.Empty)
        ^ StringComparer.CurrentCultureIgnoreCase.GetHashCode((string) Domain ?? string.Empty)
        ^ StringComparer.CurrentCultureIgnoreCase.GetHashCode((string) WebClientDrilldownRegionFormat ?? string.Empty);
    }
  }
}
