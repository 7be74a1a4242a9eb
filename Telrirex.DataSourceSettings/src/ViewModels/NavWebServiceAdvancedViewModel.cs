/*
 * Advanced settings page for the web service data source, adding timeout, page size, maximum
 * message size and maximum request duration to the inherited advanced settings. Each property
 * creates its SettingViewModel on first access, copies the current value from Info, marks it
 * shared when the setting's scope is DataSource, and writes each change back to Info through
 * ValueChanging. The casts of base.Info to NavWebServiceDataSourceInfo rely on the constructor
 * accepting only that type.
 */
using Telrirex.Data.Shared.Nav;
using GartaDex;
using TalbeTia;
using TalbeTia.UI.ViewModels;


namespace Telrirex.DataSourceSettings.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    class NavWebServiceAdvancedViewModel : NavAdvancedViewModel
    {
        #region Private Members

        /// <summary>
        /// Lazily created wrappers, one for each web service setting exposed below.
        /// </summary>
        private SettingViewModel<int> myTimeout;
        private SettingViewModel<double> myPageSize;
        private SettingViewModel<int> myMaxMessageSize;
        private SettingViewModel<int> myMaxRequestDuration;

        #endregion

        #region Properties

        public SettingViewModel<int> Timeout
        {
            get
            {
                if (myTimeout == null)
                {
                    // Only the timeout comes from the base info type without a cast. The value is
                    // copied once, so later changes to Info are not reflected in the wrapper.
                    myTimeout = new SettingViewModel<int>() { Value = base.Info.WebServiceTimeout.Value, IsShared = base.Info.WebServiceTimeout.Scope == SettingScope.DataSource };
                    myTimeout.ValueChanging += (sender, e) => base.Info.WebServiceTimeout.Value = e.Value;
                }

                return myTimeout;
            }
        }

        public SettingViewModel<double> PageSize
        {
            get
            {
                if (myPageSize == null)
                {
                    // The page size is held as a double and is read from and written to
                    // PageSizeV2.
                    myPageSize = new SettingViewModel<double>() { Value = ((NavWebServiceDataSourceInfo)base.Info).PageSizeV2.Value, IsShared = ((NavWebServiceDataSourceInfo)base.Info).PageSizeV2.Scope == SettingScope.DataSource };
                    myPageSize.ValueChanging += (sender, e) => ((NavWebServiceDataSourceInfo)base.Info).PageSizeV2.Value = e.Value;
                }

                return myPageSize;
            }
        }

        public SettingViewModel<int> MaxMessageSize
        {
            get
            {
                if (myMaxMessageSize == null)
                {
                    // Maximum message size is read from and written back to the web service info's
                    // MaxMessageSize setting.
                    myMaxMessageSize = new SettingViewModel<int>() { Value = ((NavWebServiceDataSourceInfo)base.Info).MaxMessageSize.Value, IsShared = ((NavWebServiceDataSourceInfo)base.Info).MaxMessageSize.Scope == SettingScope.DataSource };
                    myMaxMessageSize.ValueChanging += (sender, e) => ((NavWebServiceDataSourceInfo)base.Info).MaxMessageSize.Value = e.Value;
                }

                return myMaxMessageSize;
            }
        }

        public SettingViewModel<int> MaxRequestDuration
        {
            get
            {
                if (myMaxRequestDuration == null)
                {
                    // Maximum request duration follows the same pattern as the other settings,
                    // through MaxRequestDuration.
                    myMaxRequestDuration = new SettingViewModel<int>() { Value = ((NavWebServiceDataSourceInfo)base.Info).MaxRequestDuration.Value, IsShared = ((NavWebServiceDataSourceInfo)base.Info).MaxRequestDuration.Scope == SettingScope.DataSource };
                    myMaxRequestDuration.ValueChanging += (sender, e) => ((NavWebServiceDataSourceInfo)base.Info).MaxRequestDuration.Value = e.Value;
                }

                return myMaxRequestDuration;
            }
        }

        /// <summary>
        /// Read from the global settings on each access. It is not cached and raises no change
        /// notification, so bindings see a new value only when they read again.
        /// </summary>
        public bool IsPlatformEnabled
        {
            get
            {
                return TelrirexSettings.Instance.Platform;
            }
        }

        #endregion

        #region Constructor

        public NavWebServiceAdvancedViewModel(NavWebServiceDataSourceInfo info, string header, string caption)
            : base(info, header, caption)
        {
        }

        #endregion
    }
}
