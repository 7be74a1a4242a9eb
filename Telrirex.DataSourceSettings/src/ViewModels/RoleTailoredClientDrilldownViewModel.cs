/*
 * Holds the role-tailored client drilldown settings: client directory, server, port and instance.
 * Each is lazily wrapped in a SettingViewModel that is seeded from Info and writes edits back to
 * it. The server, port and instance fields are hidden for remote-service data sources.
 */
using System.Reflection;
using Telrirex.Data.Shared.Nav;
using GartaDex;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class RoleTailoredClientDrilldownViewModel : DrilldownViewModel
    {
        public SettingViewModel<string> RTCDirectory
        {
            get
            {
                if (myRTCDirectory == null)
                {
                    // Seeded from Info on first access and marked shared when the stored setting's
                    // scope is Jcm. Later edits flow back to Info only through ValueChanging.
                    myRTCDirectory = new SettingViewModel<string> { Value = Info.ClientPath.Value, IsShared = Info.ClientPath.Scope == SettingScope.Jcm };
                    myRTCDirectory.ValueChanging += (sender, e) => Info.ClientPath.Value = e.Value;
                }
                return myRTCDirectory;
            }
        }

        public SettingViewModel<string> RTCServer
        {
            get
            {
                if (myRTCServer == null)
                {
                    myRTCServer = new SettingViewModel<string> { Value = Info.DrilldownServer.Value, IsShared = Info.DrilldownServer.Scope == SettingScope.Jcm };
                    myRTCServer.ValueChanging += (sender, e) => Info.DrilldownServer.Value = e.Value;
                }
                return myRTCServer;
            }
        }

        public SettingViewModel<int> RTCPort
        {
            get
            {
                if (myRTCPort == null)
                {
                    myRTCPort = new SettingViewModel<int> { Value = Info.RoleTailoredClientDrilldownPort.Value, IsShared = Info.RoleTailoredClientDrilldownPort.Scope == SettingScope.Jcm };
                    myRTCPort.ValueChanging += (sender, e) => Info.RoleTailoredClientDrilldownPort.Value = e.Value;
                }
                return myRTCPort;
            }
        }

        public SettingViewModel<string> RTCInstance
        {
            get
            {
                if (myRTCInstance == null)
                {
                    myRTCInstance = new SettingViewModel<string> { Value = Info.RoleTailoredClientInstance.Value, IsShared = Info.RoleTailoredClientInstance.Scope == SettingScope.Jcm };
                    myRTCInstance.ValueChanging += (sender, e) => Info.RoleTailoredClientInstance.Value = e.Value;
                }
                return myRTCInstance;
            }
        }


        /// <summary>
        /// Server, port and instance apply only when Info is not a NavRemoteServiceDataSourceInfo.
        /// </summary>
        public bool IsServerPortInstanceVisible => !(Info is NavRemoteServiceDataSourceInfo);


        public RoleTailoredClientDrilldownViewModel(NavRtcDataSourceInfo info) : base(info) { }


        /// <summary>
        /// Copies Info.DrilldownServer into the setting after Info has changed elsewhere. If the
        /// setting is created by this very call, it is seeded with the same value and nothing is
        /// raised. When the value does change, the handler writes that same value back into Info.
        /// </summary>
        public void UpdateServer() => RTCServer.Value = Info.DrilldownServer.Value;


        private SettingViewModel<string> myRTCDirectory;
        private SettingViewModel<string> myRTCServer;
        private SettingViewModel<int> myRTCPort;
        private SettingViewModel<string> myRTCInstance;
    }
}
