/*
 * Authentication-type option for a NAV remote service data source with two sets of credentials:
 * the NAV user and password, overriding the base members, and a separate IIS user name, password
 * and domain. Each wrapper is built on first read from the matching Info setting, is marked shared
 * when that setting's scope is Shared, and copies every edit back into Info.
 */
using System.Reflection;
using TalbeTia.UI.ViewModels;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using GartaDex;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class NavRemoteServiceAuthenticationTypeViewModel : NavRtcAuthenticationTypeViewModel<NavRemoteServiceAuthenticationType>
    {
        #region Constructor

        public NavRemoteServiceAuthenticationTypeViewModel(IAuthenticationTypeInfo<NavRemoteServiceAuthenticationType> info, string name, NavRemoteServiceAuthenticationType authenticationType, bool domainVisible)
            : base(info, name, authenticationType, domainVisible)
        {
            // The cast fails with InvalidCastException when info is any other implementation, so
            // only NavRemoteServiceDataSourceInfo instances can be passed.
            Info = (NavRemoteServiceDataSourceInfo)info;
        }

        #endregion

        #region Members

        /// <summary>
        /// Declared as the user-credentials interface, so the members below only see its credential
        /// settings.
        /// </summary>
        protected INavUserAuthenticationTypeInfo Info { get; private set; }

        #endregion

        #region Binding Source

        private SettingViewModel<string> myUserName;

        public override SettingViewModel<string> UserName
        {
            get
            {
                if (myUserName == null)
                {
                    // Seeded inside the initializer before the handler is attached, so seeding
                    // never writes back into Info.
                    myUserName = new SettingViewModel<string> { Value = Info.NavUserId.Value, IsShared = Info.NavUserId.Scope == SettingScope.Shared };
                    myUserName.ValueChanging += (sender, e) =>
                        {
                            Info.NavUserId.Value = e.Value;

                            // Domain is derived from the user id only when the domain is visible
                            // for this authentication type; otherwise it is left untouched.
                            if (DomainVisible)
                            {
                                this.SetDomain(e.Value);
                            }
                        };
                }
                return myUserName;
            }
        }


        private SettingViewModel<string> myPassword;

        public override SettingViewModel<string> Password
        {
            get
            {
                if (myPassword == null)
                {
                    // Stores the NAV password; the IIS credentials below are kept in separate
                    // settings.
                    myPassword = new SettingViewModel<string> { Value = Info.NavPassword.Value, IsShared = Info.NavPassword.Scope == SettingScope.Shared };
                    myPassword.ValueChanging += (sender, e) =>
                        {
                            Info.NavPassword.Value = e.Value;
                        };
                }
                return myPassword;
            }
        }

        private SettingViewModel<string> myIisUserName;

        public SettingViewModel<string> IisUserName
        {
            get
            {
                if (myIisUserName == null)
                {
                    // The IIS user name is independent of the NAV user name and never affects the
                    // derived domain.
                    myIisUserName = new SettingViewModel<string> { Value = Info.IisUserName.Value, IsShared = Info.IisUserName.Scope == SettingScope.Shared };
                    myIisUserName.ValueChanging += (sender, e) =>
                        {
                            Info.IisUserName.Value = e.Value;
                        };
                }
                return myIisUserName;
            }
        }


        private SettingViewModel<string> myIisUserPassword;

        public SettingViewModel<string> IisUserPassword
        {
            get
            {
                if (myIisUserPassword == null)
                {
                    // Each edit is written straight into Info.IisUserPassword.
                    myIisUserPassword = new SettingViewModel<string> { Value = Info.IisUserPassword.Value, IsShared = Info.IisUserPassword.Scope == SettingScope.Shared };
                    myIisUserPassword.ValueChanging += (sender, e) =>
                        {
                            Info.IisUserPassword.Value = e.Value;
                        };
                }
                return myIisUserPassword;
            }
        }

        private SettingViewModel<string> myIisUserDomain;

        public SettingViewModel<string> IisUserDomain
        {
            get
            {
                if (myIisUserDomain == null)
                {
                    // Unlike the NAV domain, this value is entered by the user directly and is not
                    // derived from any user name.
                    myIisUserDomain = new SettingViewModel<string> { Value = Info.IisUserDomain.Value, IsShared = Info.IisUserDomain.Scope == SettingScope.Shared };
                    myIisUserDomain.ValueChanging += (sender, e) =>
                        {
                            Info.IisUserDomain.Value = e.Value;
                        };
                }
                return myIisUserDomain;
            }
        }


        #endregion
    }
}
