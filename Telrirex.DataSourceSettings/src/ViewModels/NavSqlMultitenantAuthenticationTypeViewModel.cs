/*
 * Reuses the inherited authentication page for the multitenant application database by rebinding
 * the user name and password settings to Info's MultitenantApp fields instead of the base ones.
 * The constructor first passes the multitenant domain and user id settings to
 * UpgradeLegacyDomainSetting and then calls SetDomain with the stored user id. Later user name
 * edits call SetDomain again, but only while DomainVisible is true.
 */
using TalbeTia.UI.ViewModels;
using Telrirex.Data.Shared.Nav;
using GartaDex;
using System.Reflection;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class NavSqlMultitenantAuthenticationTypeViewModel : NavRtcAuthenticationTypeViewModel<NavSqlAuthenticationType>
    {
        #region Fields
        private SettingViewModel<string> myUserName;
        private SettingViewModel<string> myPassword;
        #endregion

        #region Properties
        private NavSqlDataSourceInfo Info => base.Info as NavSqlDataSourceInfo;

        public override SettingViewModel<string> UserName
        {
            get
            {
                if (myUserName == null)
                {
                    myUserName = new SettingViewModel<string>()
                    {
                        Value = Info.MultitenantAppUserId.Value,
                        IsShared = Info.MultitenantAppUserId.Scope == SettingScope.Shared
                    };
                    myUserName.ValueChanging += delegate (object sender, ValueChangingEventArgs<string> e)
                    {
                        Info.MultitenantAppUserId.Value = e.Value;
                        // Only when the domain is shown does an edited user name go through
                        // SetDomain; otherwise just the user id is stored.
                        if (DomainVisible)
                        {
                            this.SetDomain(e.Value);
                        }
                    };
                }
                return myUserName;
            }
        }

        public override SettingViewModel<string> Password
        {
            get
            {
                if (myPassword == null)
                {
                    myPassword = new SettingViewModel<string>()
                    {
                        Value = Info.MultitenantAppPassword.Value,
                        IsShared = Info.MultitenantAppPassword.Scope == SettingScope.Shared
                    };
                    // Password edits are stored as typed, with no domain handling.
                    myPassword.ValueChanging += delegate (object sender, ValueChangingEventArgs<string> e)
                    {
                        Info.MultitenantAppPassword.Value = e.Value;
                    };
                }
                return myPassword;
            }
        }
        #endregion

        #region Constructors
        public NavSqlMultitenantAuthenticationTypeViewModel(NavSqlDataSourceInfo info, string name, NavSqlAuthenticationType authenticationType, bool domainVisible)
            : base(info, name, authenticationType, domainVisible)
        {
            // UpgradeLegacyDomainSetting runs first, so SetDomain reads MultitenantAppUserId as it
            // stands after that call.
            this.UpgradeLegacyDomainSetting(info.MultitenantAppDomain, info.MultitenantAppUserId);
            this.SetDomain(info.MultitenantAppUserId.Value);
        }
        #endregion
    }
}
