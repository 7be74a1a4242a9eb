/*
 * Exposes a data source's authentication settings as four setting wrappers that are each built on
 * first read and seeded from the matching setting on the shared info object. Each wrapper's
 * ValueChanging handler writes the edit back to the info. Some handlers also update related
 * settings: turning Windows authentication on blanks the user id, password and SQL method, and
 * picking a method sets the Windows flag. IsShared on every wrapper tells whether that setting's
 * scope is shared with all data sources.
 */
using System.Reflection;
using Telrirex.Data.Shared;
using GartaDex;
using GartaDex.Resources;
using Microsoft.Data.SqlClient;

namespace Telrirex.DataSourceSettings.ViewModels
{
  [Obfuscation(Exclude = true)]
  class AuthenticationViewModel : PageViewModel
  {
    SettingViewModel<bool> myWindowsAuthentication;
    SettingViewModel<string> myUserName;
    SettingViewModel<string> myPassword;
    SettingViewModel<SqlAuthenticationMethod> mySqlAuthenticationMethod;

    public SettingViewModel<bool> WindowsAuthentication
    {
      get
      {
        if (myWindowsAuthentication == null)
        {
          myWindowsAuthentication = new SettingViewModel<bool>
          {
            Value = Info.WindowsAuthentication,
            IsShared = 
                Info.WindowsAuthentication.Scope == SettingScope.ShareWithAllDataSources
          };

          myWindowsAuthentication.ValueChanging += (sender, e) =>
          {
            Info.WindowsAuthentication.Value = e.Value;
            if (e.Value)
            {
              // Windows authentication carries no credentials, so the stored user id and password
              // are cleared and the method is reset to NotSpecified.
              Info.UserId.Value = string.Empty;
              Info.Password.Value = string.Empty;
              Info.SqlAuthenticationMethodType.Value = SqlAuthenticationMethod.NotSpecified;
            }
            else
            {
              // Restores the credentials from the wrappers, which still hold what was typed before
              // the info was cleared. This reads myUserName and myPassword directly, so the
              // UserName and Password getters must have run first.
              Info.UserId.Value = myUserName.Value;
              Info.Password.Value = myPassword.Value;
            }
          };
        }

        return myWindowsAuthentication;
      }
    }

    public SettingViewModel<SqlAuthenticationMethod> SqlAuthenticationType
    {
      get
      {
        if (mySqlAuthenticationMethod == null)
        {
            mySqlAuthenticationMethod = new SettingViewModel<SqlAuthenticationMethod>
          {
            Value = Info.SqlAuthenticationMethodType,
            IsShared = Info.SqlAuthenticationMethodType.Scope == SettingScope.ShareWithAllDataSources
          };

          mySqlAuthenticationMethod.ValueChanging += (sender, e) =>
          {
            Info.SqlAuthenticationMethodType.Value = e.Value;
            // NotSpecified turns Windows authentication on in the info, and any other method turns
            // it off. Only the info changes here, not the myWindowsAuthentication wrapper.
            Info.WindowsAuthentication.Value = (e.Value == SqlAuthenticationMethod.NotSpecified);
            // Both flags are computed from the info's method value that was just changed, so bound
            // views must be told to read them again.
            OnPropertyChanged(nameof(IsAzureAdWithMfa));
            OnPropertyChanged(nameof(IsAzureAdWithServicePrincipal));
          };
        }

        return mySqlAuthenticationMethod;
      }
    }

    public SettingViewModel<string> UserName
    {
      get
      {
        if (myUserName == null)
        {
          myUserName = new SettingViewModel<string>
          {
            Value = Info.UserId,
            IsShared = Info.UserId.Scope == SettingScope.ShareWithAllDataSources
          };

          myUserName.ValueChanging += (sender, e) =>
          {
            Info.UserId.Value = e.Value;
          };
        }

        return myUserName;
      }
    }

    public SettingViewModel<string> Password
    {
      get
      {
        if (myPassword == null)
        {
          myPassword = new SettingViewModel<string>
          {
            Value = Info.Password.Value,
            IsShared = Info.Password.Scope == SettingScope.ShareWithAllDataSources
          };

          myPassword.ValueChanging += (sender, e) =>
          {
            Info.Password.Value = e.Value;
          };
        }

        return myPassword;
      }
    }

    IAuthenticationInfo Info { get; set; }
    public bool IsDatawarehouse { get; set; }
    /// <summary>
    /// For example, choosing ActiveDirectoryInteractive makes this true and
    /// IsAzureAdWithServicePrincipal false.
    /// </summary>
    public bool IsAzureAdWithMfa => Info.SqlAuthenticationMethodType.Value == SqlAuthenticationMethod.ActiveDirectoryInteractive;
    public bool IsAzureAdWithServicePrincipal => Info.SqlAuthenticationMethodType.Value == SqlAuthenticationMethod.ActiveDirectoryServicePrincipal;

    public AuthenticationViewModel(IAuthenticationInfo info, string header, string caption, bool isDatawarehouse = false) : base(header, caption)
    {
      Info = info;
      IsDatawarehouse = isDatawarehouse;
    }
  }
}
