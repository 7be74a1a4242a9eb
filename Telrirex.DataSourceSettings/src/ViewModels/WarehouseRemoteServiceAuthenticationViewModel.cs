/*
 * Authentication page for the remote warehouse source. User name and password are lazy
 * SettingViewModels that write each edit back to Info, and Domain is a notifying property that
 * SetDomain keeps in step with the user name. The constructor first runs the legacy domain upgrade
 * and then calls SetDomain with the stored user id.
 */
using GartaDex;
using System.Reflection;
using TalbeTia.UI.ViewModels;
using Telrirex.Data.Shared.Ado;
using GartaDex.Resources;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class WarehouseRemoteServiceAuthenticationViewModel : PageViewModel, IDomainViewModel
    {

        #region Instance Members

        private SettingViewModel<string> myUserName;
        private SettingViewModel<string> myPassword;
        private string myDomain;

        public SettingViewModel<string> UserName
        {
            get
            {
                if (myUserName == null)
                {
                    myUserName =
                        new SettingViewModel<string>
                            {
                                Value = Info.UserId.Value,
                                IsShared = Info.UserId.Scope == SettingScope.Global
                            };
                    // Each user name edit updates Info.UserId first and then calls SetDomain with
                    // the new text, so Domain follows every change.
                    myUserName.ValueChanging += (sender, e) =>
                                                 {
                                                     Info.UserId.Value = e.Value;
                                                     this.SetDomain(e.Value);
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
                    myPassword =
                        new SettingViewModel<string>
                            {
                                Value = Info.Password.Value,
                                IsShared = Info.Password.Scope == SettingScope.Global
                            };
                    // The password is stored in Info as entered, with no transformation here.
                    myPassword.ValueChanging += (sender, e) => { Info.Password.Value = e.Value; };
                }

                return myPassword;
            }
        }

        /// <summary>
        /// Held only in this view model and never written to Info by this class; PropertyChanged
        /// fires only when the value actually changes.
        /// </summary>
        public string Domain
        {
            get { return myDomain; }
            set
            {
                if (myDomain != value)
                {
                    myDomain = value;
                    OnPropertyChanged(nameof(Domain));
                }
            }
        }

        #endregion

        #region Properties

        private WarehouseRemoteServiceDataSourceInfo Info { get; set; }

        #endregion

        #region Constructors

        public WarehouseRemoteServiceAuthenticationViewModel(WarehouseRemoteServiceDataSourceInfo info,
                                               string header,
                                               string caption)
            : base(header, caption)
        {
            Info = info;
            // The legacy upgrade runs before SetDomain, so SetDomain reads whatever user id the
            // upgrade leaves in Info.
            this.UpgradeLegacyDomainSetting(info.Domain, info.UserId);
            this.SetDomain(info.UserId.Value);
        }

        #endregion

    }
}
