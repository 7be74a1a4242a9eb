/*
 * Presents a cube data source's authentication settings to a settings page. The authentication
 * type, user name, password and domain are each wrapped in a SettingViewModel that is created on
 * first read and whose ValueChanging handler writes the new value straight into the shared
 * CubeDataSourceInfo. Update is called from the constructor and can be called again. It uses the
 * server kind to decide whether credentials may be entered and which fields are visible. For Azure
 * Analysis Services it also forces the type and clears the domain.
 */
namespace Telrirex.DataSourceSettings.ViewModels
{
    using System.Reflection;

    using Telrirex.Data.Shared.Cubes;
    using Telrirex.Services.Shared;
    using GartaDex;

    /// <summary>
    /// The CubeAuthenticationViewModel.
    /// </summary>
    [Obfuscation(Exclude = true)]
    class CubeAuthenticationViewModel : PageViewModel
    {
        #region Properties

        /// <summary>
        /// Every wrapper reads its initial value and scope from this object and writes its changes
        /// into it.
        /// </summary>
        CubeDataSourceInfo Info { get; set; }

        SettingViewModel<CubeAuthenticationType> myAuthenticationType;
        
        /// <summary>
        /// Choosing WindowsCurrentUser empties the user, password and domain in Info but not in the
        /// wrapper view models, so choosing another type later copies the kept values back.
        /// Example: the user types a name, switches to the current user (Info.UserId becomes
        /// empty), then switches back, and Info.UserId is restored from UserName.Value.
        /// </summary>
        public SettingViewModel<CubeAuthenticationType> AuthenticationType
        {
            get
            {
                if(myAuthenticationType == null)
                {
                    // IsShared is true only when the setting's Scope is Shared.
                    myAuthenticationType = new SettingViewModel<CubeAuthenticationType>()
                    {
                        Value = Info.AuthenticationType.Value,
                        IsShared = Info.AuthenticationType.Scope == SettingScope.Shared
                    };

                    myAuthenticationType.ValueChanging += (sender, e) =>
                        {
                            // The new type is written to Info before the credentials are adjusted.
                            Info.AuthenticationType.Value = e.Value;

                            if (e.Value == CubeAuthenticationType.WindowsCurrentUser)
                            {
                                Info.UserId.Value = string.Empty;
                                Info.Password.Value = string.Empty;
                                Info.Domain.Value = string.Empty;
                            }
                            else
                            {
                                // These are read through the lazy properties, so the view models
                                // are created here if UserName, Password or Domain was never
                                // accessed first.
                                Info.UserId.Value = this.UserName.Value;
                                Info.Password.Value = this.Password.Value;
                                Info.Domain.Value = this.Domain.Value;
                            }
                        };
                }

                return myAuthenticationType;
            }
        }

        SettingViewModel<string> myUserName;
        
        public SettingViewModel<string> UserName
        {
            get
            {
                if(myUserName == null)
                {
                    myUserName = new SettingViewModel<string>()
                    {
                        Value = Info.UserId.Value,
                        IsShared = Info.UserId.Scope == SettingScope.Shared
                    };

                    myUserName.ValueChanging += (sender, e) =>
                        {
                            Info.UserId.Value = e.Value;
                        };
                }

                return myUserName;
            }
        }

        SettingViewModel<string> myPassword;
        
        public SettingViewModel<string> Password
        {
            get
            {
                if (myPassword == null)
                {
                    myPassword = new SettingViewModel<string>()
                    {
                        Value = Info.Password.Value,
                        IsShared = Info.Password.Scope == SettingScope.Shared
                    };

                    myPassword.ValueChanging += (sender, e) =>
                        {
                            Info.Password.Value = e.Value;
                        };
                }

                return myPassword;
            }
        }
     
        SettingViewModel<string> myDomain;
        
        public SettingViewModel<string> Domain
        {
            get
            {
                if (myDomain == null)
                {
                    myDomain = new SettingViewModel<string>()
                    {
                        Value = Info.Domain.Value,
                        IsShared = Info.Domain.Scope == SettingScope.Shared
                    };

                    myDomain.ValueChanging += (sender, e) =>
                        {
                            Info.Domain.Value = e.Value;
                        };
                }

                return myDomain;
            }
        }

        bool myCanSpecifyCredentials;

        /// <summary>
        /// Indicates whether the credentials can be specified.
        /// </summary>
        public bool CanSpecifyCredentials
        {
            get { return this.myCanSpecifyCredentials; }

            set
            {
                // The reset below runs only on a change from true to false, and it reads the field
                // myAuthenticationType directly rather than going through the AuthenticationType
                // getter.
                if(this.myCanSpecifyCredentials != value)
                {
                    this.myCanSpecifyCredentials = value;

                    if(!this.myCanSpecifyCredentials)
                    {
                        this.myAuthenticationType.Value = CubeAuthenticationType.WindowsCurrentUser;

                        // AuthenticationType is notified before CanSpecifyCredentials.
                        OnPropertyChanged("AuthenticationType");
                    }

                    OnPropertyChanged("CanSpecifyCredentials");
                }
            }
        }

        bool myIsDomainVisible;

        /// <summary>
        /// Indicates whether the Domain setting should be visible.
        /// </summary>
        public bool IsDomainVisible
        {
            get { return this.myIsDomainVisible; }

            set
            {
                if(this.myIsDomainVisible != value)
                {
                    this.myIsDomainVisible = value;

                    OnPropertyChanged("IsDomainVisible");
                }
            }
        }

        bool myIsAuthenticationTypeVisible;

        /// <summary>
        /// Indicates whether the AuthenticationType setting should be visible.
        /// </summary>
        public bool IsAuthenticationTypeVisible
        {
            get { return this.myIsAuthenticationTypeVisible; }

            set
            {
                if (this.myIsAuthenticationTypeVisible != value)
                {
                    this.myIsAuthenticationTypeVisible = value;

                    OnPropertyChanged("IsAuthenticationTypeVisible");
                }
            }
        }
        
        #endregion

        #region Construction

        /// <summary>
        /// Info is assigned before Update because Update and the lazy getters both read it.
        /// </summary>
        public CubeAuthenticationViewModel(CubeDataSourceInfo info, string header, string caption)
            : base(header, caption)
        {
            Info = info;

            Update();
        }

        #endregion

        #region Implementation

        /// <summary>
        /// The first matching case wins, and HTTP is checked before Azure, so a source with both
        /// flags set takes the HTTP branch. Example: for a plain server, setting
        /// CanSpecifyCredentials to false from its initial false raises nothing.
        /// </summary>
        public void Update()
        {
            if (Info.IsHttpServer)
            {
                CanSpecifyCredentials = true;

                IsDomainVisible = true;
                IsAuthenticationTypeVisible = true;

                return;
            }

            if (Info.IsAzureAnalysisServices)
            {
                CanSpecifyCredentials = true;

                // Goes through the Domain getter, so the wrapper is created here if it did not
                // exist yet.
                Domain.Value = string.Empty;

                IsDomainVisible = false;
                IsAuthenticationTypeVisible = false;

                // Assigned after the visibility flags through the getter, which creates the
                // wrapper if needed.
                AuthenticationType.Value = CubeAuthenticationType.WindowsOtherUser;

                return;
            }

            CanSpecifyCredentials = false;
            IsDomainVisible = true;
            IsAuthenticationTypeVisible = true;
        }

        #endregion
    }
}
