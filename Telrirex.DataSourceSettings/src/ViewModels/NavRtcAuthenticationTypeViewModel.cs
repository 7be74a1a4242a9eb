/*
 * Holds one authentication type option, with its name, its type value of T, and user name and
 * password settings bound to an IAuthenticationTypeInfo<T>. When the domain is visible, Domain is
 * derived from the user name at construction and again whenever the user name changes.
 */
using Telrirex.Data.Shared;
using GartaDex;
using TalbeTia.UI.ViewModels;


namespace Telrirex.DataSourceSettings.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class NavRtcAuthenticationTypeViewModel<T> : ViewModelBase, IDomainViewModel
    {
        #region Private Members

        private SettingViewModel<string> myUserName;
        private SettingViewModel<string> myPassword;
        private string myDomain;

        #endregion

        #region Public Properties

        public string Name { get; private set; }

        public T AuthenticationType { get; private set; }

        public virtual SettingViewModel<string> UserName
        {
            get
            {
                if (myUserName == null)
                {
                    // The initial value is read from Info once. IsShared is true when the
                    // setting's scope is DataSource, and each change is written straight back to
                    // Info.UserId.
                    myUserName = new SettingViewModel<string>() { Value = Info.UserId.Value, IsShared = Info.UserId.Scope == SettingScope.DataSource };
                    myUserName.ValueChanging += (sender, e) =>
                    {
                        Info.UserId.Value = e.Value;
                        if (DomainVisible)
                        {
                            this.SetDomain(e.Value);
                        }
                    };
                }

                return myUserName;
            }
        }

        public virtual SettingViewModel<string> Password
        {
            get
            {
                if (myPassword == null)
                {
                    myPassword = new SettingViewModel<string>() { Value = Info.Password.Value, IsShared = Info.Password.Scope == SettingScope.DataSource };
                    // Changes go straight back to Info.Password; no domain handling is involved.
                    myPassword.ValueChanging += (sender, e) => Info.Password.Value = e.Value;
                }

                return myPassword;
            }
        }

        public string Domain
        {
            get
            {
                return myDomain;
            }
            set
            {
                // A change notification is raised only when the value actually differs.
                if (myDomain != value)
                {
                    myDomain = value;
                    OnPropertyChanged(nameof(Domain));
                }
            }
        }

        protected virtual IAuthenticationTypeInfo<T> Info { get; private set; }

        protected bool DomainVisible { get; }

        #endregion

        #region Constructor

        public NavRtcAuthenticationTypeViewModel(IAuthenticationTypeInfo<T> info, string name, T authenticationType,
            bool domainVisible)
        {
            Info = info;
            Name = name;
            AuthenticationType = authenticationType;
            DomainVisible = domainVisible;

            // The legacy domain setting is upgraded before SetDomain reads info.UserId.Value, and
            // neither runs when the domain is hidden.
            if (domainVisible)
            {
                this.UpgradeLegacyDomainSetting(info.Domain, info.UserId);
                this.SetDomain(info.UserId.Value);
            }
        }

        #endregion
    }
}
