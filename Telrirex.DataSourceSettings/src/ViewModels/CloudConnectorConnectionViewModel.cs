/*
 * Gives a connection page host name and port number settings backed by a cloud connector data
 * source. The wrappers are created lazily from the private Info object, and their ValueChanging
 * handlers copy each new string straight back into it.
 */
using GartaDex;
using Telrirex.Data;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.CloudConnector;
using GartaDex.Resources;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    class CloudConnectorConnectionViewModel : PageViewModel
    {
        private SettingViewModel<string> myHostName;
        public SettingViewModel<string> HostName
        {
            get
            {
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
                    // Copies the new port text into Info as a raw string, with no parsing or range
                    // check here.
                    myPortNumber.ValueChanging += (sender, e) =>
                    {
                        Info.PortNumber.Value = e.Value;
                    };
                }
                return myPortNumber;
            }
        }

        /// <summary>
        /// Private, so only the constructor sets it. Both wrappers read it on first access, and
        /// their handlers write back into it.
        /// </summary>
        private CloudConnectorDataSourceInfo Info
        {
            get; set;
        }

        public CloudConnectorConnectionViewModel(CloudConnectorDataSourceInfo info, string header, string caption)
            : base(header, caption)
        {
            this.Info = info;

        }
    }
}
