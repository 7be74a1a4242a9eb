/*
 * Exposes a cloud connector data source's host name and port number as editable setting wrappers
 * for an authentication page. Each wrapper is built on first read from Info and pushes every later
 * edit back into Info, so Info must be set before either property is read.
 */
using GartaDex;
using Telrirex.Data;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.CloudConnector;
using GartaDex.Resources;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    class CloudConnectorAuthenticationViewModel : PageViewModel
    {
        private SettingViewModel<string> myHostName;
        public SettingViewModel<string> HostName
        {
            get
            {
                // Built once and cached. Value and IsShared are snapshots taken on this first
                // read, but the handler looks Info up each time it fires, so edits go to whichever
                // Info is assigned at that moment.
                if (myHostName == null)
                {

                    myHostName = new SettingViewModel<string>()
                    {
                        Value = Info.HostName.Value,
                        IsShared = Info.HostName.Scope == SettingScope.Common,
                    };
                    myHostName.ValueChanging += (sender, e) =>
                    {
                        Info.HostName.Value = e.Value;
                    };
                }
                return myHostName;
            }
        }
        private SettingViewModel<string> myPortNumber;
        public SettingViewModel<string> PortNumber
        {
            get
            {
                if (myPortNumber == null)
                {

                    myPortNumber = new SettingViewModel<string>()
                    {
                        Value = Info.PortNumber.Value,
                        IsShared = Info.PortNumber.Scope == SettingScope.Common,
                    };
                    myPortNumber.ValueChanging += (sender, e) =>
                    {
                        Info.PortNumber.Value = e.Value;
                    };
                }
                return myPortNumber;
            }
        }
        public CloudConnectorDataSourceInfo Info
        {
            get; set;
        }
        /// <summary>
        /// Only stores Info. The wrappers are created later, on the first read of HostName or
        /// PortNumber.
        /// </summary>
        public CloudConnectorAuthenticationViewModel(CloudConnectorDataSourceInfo info, string header, string caption)
            : base(header, caption)
        {
            this.Info = info;

        }
    }
}
