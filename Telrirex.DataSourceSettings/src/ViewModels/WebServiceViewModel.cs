/*
 * Page view model for a Nav web service data source. It exposes server, port, instance, timeout,
 * SSL and the SOAP and OData switches as setting view models, and works out which related controls
 * are visible. Each setting view model is created on first read from the matching Info setting,
 * flagged shared by that setting's scope, and pushes every changing value back into Info. The SOAP
 * and OData handlers also raise property changes for the visibility properties, which read Info
 * directly and so rely on Info being updated first.
 */
using GartaDex;
using Telrirex.Data.Shared.Nav;
using System.Reflection;
using System.Windows;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class WebServiceViewModel : PageViewModel
    {
        private SettingViewModel<string> myServer;
        public SettingViewModel<string> Server
        {
            get
            {
                // The Info setting is read once, on first access. Later changes made directly to
                // Info do not reach this view model.
                if (this.myServer == null)
                {
                    this.myServer = new SettingViewModel<string> { Value = this.Info.WebServiceServer.Value, IsShared = (this.Info.WebServiceServer.Scope == SettingScope.Shared) };
                    // The delegate reads this.Info when it runs. If Info is replaced after
                    // creation, writes go to the new info while the displayed value came from the
                    // old one.
                    this.myServer.ValueChanging += delegate(object sender, ValueChangingEventArgs<string> e)
                    {
                        this.Info.WebServiceServer.Value = e.Value;
                    };
                }
                return this.myServer;
            }
        }

        private SettingViewModel<int> myPort;
        public SettingViewModel<int> Port
        {
            get
            {
                if (this.myPort == null)
                {
                    this.myPort = new SettingViewModel<int> { Value = this.Info.WebServicePort.Value, IsShared = (this.Info.WebServicePort.Scope == SettingScope.Shared) };
                    this.myPort.ValueChanging += delegate(object sender, ValueChangingEventArgs<int> e)
                    {
                        this.Info.WebServicePort.Value = e.Value;
                    };
                }
                return this.myPort;
            }
        }

        private SettingViewModel<string> myInstance;
        public SettingViewModel<string> Instance
        {
            get
            {
                if (this.myInstance == null)
                {
                    this.myInstance = new SettingViewModel<string> { Value = this.Info.WebServiceInstance.Value, IsShared = (this.Info.WebServiceInstance.Scope == SettingScope.Shared) };
                    this.myInstance.ValueChanging += delegate(object sender, ValueChangingEventArgs<string> e)
                    {
                        this.Info.WebServiceInstance.Value = e.Value;
                    };
                }
                return this.myInstance;
            }
        }

        private SettingViewModel<int> myTimeout;
        public SettingViewModel<int> Timeout
        {
            get
            {
                if (this.myTimeout == null)
                {
                    this.myTimeout = new SettingViewModel<int> { Value = this.Info.WebServiceTimeout.Value, IsShared = (this.Info.WebServiceTimeout.Scope == SettingScope.Shared) };
                    this.myTimeout.ValueChanging += delegate(object sender, ValueChangingEventArgs<int> e)
                    {
                        this.Info.WebServiceTimeout.Value = e.Value;
                    };
                }
                return this.myTimeout;
            }
        }

        private SettingViewModel<bool> myUseSsl;
        /// <summary>
        /// Virtual, so a derived page can supply its own SSL, SOAP or OData view model.
        /// </summary>
        public virtual SettingViewModel<bool> UseSsl
        {
            get
            {
                if (this.myUseSsl == null)
                {
                    this.myUseSsl = new SettingViewModel<bool> { Value = this.Info.WebServiceUsesSsl.Value, IsShared = (this.Info.WebServiceUsesSsl.Scope == SettingScope.Shared) };
                    this.myUseSsl.ValueChanging += delegate(object sender, ValueChangingEventArgs<bool> e)
                    {
                        this.Info.WebServiceUsesSsl.Value = e.Value;
                    };
                }
                return this.myUseSsl;
            }
        }

        private SettingViewModel<bool> myUseSoapEnabled;
        public virtual SettingViewModel<bool> UseSoapEnabled
        {
            get
            {
                if (this.myUseSoapEnabled == null)
                {
                    this.myUseSoapEnabled = new SettingViewModel<bool> { Value = this.Info.UseSoapEnabled.Value, IsShared = (this.Info.UseSoapEnabled.Scope == SettingScope.Shared) };
                    this.myUseSoapEnabled.ValueChanging += delegate(object sender, ValueChangingEventArgs<bool> e)
                    {
                        this.Info.UseSoapEnabled.Value = e.Value;
                        // Info is written before these notifications, so both visibility
                        // properties re-evaluate with the new switch.
                        // IsWebServiceRadioButtonActive depends only on the type and is not
                        // raised.
                        OnPropertyChanged("IsTenantIdSupported");
                        OnPropertyChanged("IsOdataActive");
                    };
                }
                return this.myUseSoapEnabled;
            }
        }

        private SettingViewModel<bool> myUseOdataEnabled;
        public virtual SettingViewModel<bool> UseOdataEnabled
        {
            get
            {
                if (this.myUseOdataEnabled == null)
                {
                    this.myUseOdataEnabled = new SettingViewModel<bool> { Value = this.Info.UseOdataEnabled.Value, IsShared = (this.Info.UseOdataEnabled.Scope == SettingScope.Shared) };
                    this.myUseOdataEnabled.ValueChanging += delegate(object sender, ValueChangingEventArgs<bool> e)
                    {
                        this.Info.UseOdataEnabled.Value = e.Value;
                        OnPropertyChanged("IsTenantIdSupported");
                        OnPropertyChanged("IsOdataActive");
                    };
                }
                return this.myUseOdataEnabled;
            }
        }

        public Visibility IsOdataActive 
        {
            get
            {
                // OData controls are hidden only when SOAP is on and the source is neither
                // BusinessCentralExtendedRemoteService nor BusinessCentralExtendedSql. Example:
                // SOAP on with BusinessCentralExtendedSql stays visible, and SOAP off is always
                // visible.
                if (this.Info.UseSoapEnabled.Value && (this.Info?.Type != DataSourceType.BusinessCentralExtendedRemoteService)
                    && (this.Info?.Type != DataSourceType.BusinessCentralExtendedSql)) 
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public Visibility IsTenantIdSupported
        {
            get
            {
                // Tenant ID is hidden when SOAP is off, unless the source is
                // BusinessCentralExtendedRemoteService. Example: SOAP off with
                // BusinessCentralExtendedSql gives Collapsed, and SOAP on always gives Visible.
                if (!this.Info.UseSoapEnabled.Value && (this.Info?.Type != DataSourceType.BusinessCentralExtendedRemoteService))
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public Visibility IsWebServiceRadioButtonActive
        {
            get
            {
                // Visible only for the two BusinessCentralExtended types. Every other type
                // collapses the radio button.
                if ((this.Info.Type != DataSourceType.BusinessCentralExtendedSql)
                        && (this.Info.Type != DataSourceType.BusinessCentralExtendedRemoteService))
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Every property dereferences Info without a null check, so Info must be set before the
        /// view reads anything.
        /// </summary>
        protected NavDataSourceInfoBase Info { get; set; }

        /// <summary>
        /// Header and caption go to the base page view model, and info becomes the source for every
        /// setting.
        /// </summary>
        public WebServiceViewModel(NavDataSourceInfoBase info, string header, string caption) : base(header, caption)
        {
            this.Info = info;
        }
    }
}
