/*
 * Exposes the web client drilldown settings of a NavRtc data source info (server, port, instance,
 * SSL flag and region format) as editable setting view models. Each property builds its view model
 * on first read from the matching Info setting and marks it shared when that setting's scope is
 * shared. Every changing value is copied straight back into Info. UpdateServer re-reads the server
 * and instance from Info.
 */
using GartaDex;
using Telrirex.Data.Shared.Nav;
using System.Reflection;
using System.Windows;
using GartaDex.Resources;
using Telrirex.DataSourceSettings.Views;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class WebClientDrilldownViewModel : DrilldownViewModel
    {
        private SettingViewModel<string> myWebServer;
        public SettingViewModel<string> WebServer
        {
            get
            {
                // Created lazily on first read. The handler reads this.Info each time it runs, so
                // writes reach whatever Info is current.
                if (this.myWebServer == null)
                {
                    this.myWebServer = new SettingViewModel<string> { Value = this.Info.DrilldownServer.Value, IsShared = (this.Info.DrilldownServer.Scope == SettingScope.Shared) };
                    // The incoming value, e.Value, is copied into Info.DrilldownServer as each
                    // change is raised.
                    this.myWebServer.ValueChanging += delegate(object sender, ValueChangingEventArgs<string> e)
                    {
                        this.Info.DrilldownServer.Value = e.Value;
                    };
                }
                return this.myWebServer;
            }
        }

        private SettingViewModel<int> myWebPort;
        public SettingViewModel<int> WebPort
        {
            get
            {
                if (this.myWebPort == null)
                {
                    this.myWebPort = new SettingViewModel<int> { Value = this.Info.WebClientDrilldownPort.Value, IsShared = (this.Info.WebClientDrilldownPort.Scope == SettingScope.Shared) };
                    this.myWebPort.ValueChanging += delegate(object sender, ValueChangingEventArgs<int> e)
                    {
                        this.Info.WebClientDrilldownPort.Value = e.Value;
                    };
                }
                return this.myWebPort;
            }
        }

        private SettingViewModel<string> myWebInstance;
        public SettingViewModel<string> WebInstance
        {
            get
            {
                if (this.myWebInstance == null)
                {
                    this.myWebInstance = new SettingViewModel<string> { Value = this.Info.WebClientDrilldownInstance.Value, IsShared = (this.Info.WebClientDrilldownInstance.Scope == SettingScope.Shared) };
                    this.myWebInstance.ValueChanging += delegate(object sender, ValueChangingEventArgs<string> e)
                    {
                        this.Info.WebClientDrilldownInstance.Value = e.Value;
                    };
                }
                return this.myWebInstance;
            }
        }

        private SettingViewModel<bool> myUseSsl;
        public SettingViewModel<bool> UseSsl
        {
            get
            {
                if (this.myUseSsl == null)
                {
                    this.myUseSsl = new SettingViewModel<bool> { Value = this.Info.DrilldownUsesSsl.Value, IsShared = (this.Info.DrilldownUsesSsl.Scope == SettingScope.Shared) };
                    this.myUseSsl.ValueChanging += delegate(object sender, ValueChangingEventArgs<bool> e)
                    {
                        this.Info.DrilldownUsesSsl.Value = e.Value;
                    };
                }
                return this.myUseSsl;
            }
        }

        public bool UseSslEnabled
        {
            get
            {
                // SSL can be edited only when the setting is not shared and the info is not a
                // NavWebServiceDataSourceInfo using Dynamics365 authentication. Example: unshared
                // on such a Dynamics365 source gives false, unshared on any other info gives true,
                // and shared always gives false.
                return !this.UseSsl.IsShared && (!(this.Info is NavWebServiceDataSourceInfo) || (this.Info as NavWebServiceDataSourceInfo).AuthenticationType.Value != NavWebServiceAuthenticationType.Dynamics365);
            }
        }

        private SettingViewModel<string> myRegionFormat;
        public SettingViewModel<string> RegionFormat
        {
            get
            {
                if (this.myRegionFormat == null)
                {
                    this.myRegionFormat = new SettingViewModel<string> { Value = this.Info.WebClientDrilldownRegionFormat.Value, IsShared = (this.Info.WebClientDrilldownRegionFormat.Scope == SettingScope.Shared) };
                    this.myRegionFormat.ValueChanging += delegate(object sender, ValueChangingEventArgs<string> e)
                        {
                            this.Info.WebClientDrilldownRegionFormat.Value = e.Value;
                        };
                }
                return this.myRegionFormat;
            }
        }

        /// <summary>
        /// Info goes to the base drilldown view model, and the properties read it through
        /// this.Info.
        /// </summary>
        public WebClientDrilldownViewModel(NavRtcDataSourceInfo info) : base(info)
        {
        }

        public void UpdateServer()
        {
            // Reading these properties creates their view models if needed. Port, SSL and region
            // format are not refreshed.
            this.WebServer.Value = this.Info.DrilldownServer.Value;
            this.WebInstance.Value = this.Info.WebClientDrilldownInstance.Value;
        }
    }
}
