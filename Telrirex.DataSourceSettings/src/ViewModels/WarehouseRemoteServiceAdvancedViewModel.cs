/*
 * Advanced settings page for the remote warehouse source, exposing the command timeout and whether
 * binary fields appear in drilldown. Each property lazily wraps its Info setting in a
 * SettingViewModel, marks it shared when the setting's scope is global, and writes every edit back
 * to Info through ValueChanging.
 */
using GartaDex;
using System.Reflection;
using Telrirex.Data.Shared.Ado;
using GartaDex.Resources;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class WarehouseRemoteServiceAdvancedViewModel : PageViewModel
    {
        private SettingViewModel<int> myCommandTimeout;
        /// <summary>
        /// Gets the Command Timeout
        /// </summary>
        /// <value>The Command Timeout</value>
        public SettingViewModel<int> CommandTimeout
        {
            get
            {
                if (myCommandTimeout == null)
                {
                    myCommandTimeout = new SettingViewModel<int>
                                       {
                                           Value = Info.CommandTimeout.Value,
                                           IsShared = Info.CommandTimeout.Scope == SettingScope.Global
                                       };
                    // Edits reach Info as they happen; the value is passed through without any
                    // range check here.
                    myCommandTimeout.ValueChanging += (sender, e) => { Info.CommandTimeout.Value = e.Value; };
                }

                return myCommandTimeout;
            }
        }
        /// <summary>
        /// Follows the same lazy pattern as CommandTimeout: created on first read, seeded from Info
        /// and then cached, so later changes made directly to Info are not picked up.
        /// </summary>
        private SettingViewModel<bool> myShowBinaryFieldsInDrilldown;
        public SettingViewModel<bool> ShowBinaryFieldsInDrilldown
        {
            get
            {
                if (myShowBinaryFieldsInDrilldown == null)
                {
                    myShowBinaryFieldsInDrilldown = new SettingViewModel<bool>
                    {
                        Value = Info.ShowBinaryFieldsInDrilldown.Value,
                        IsShared = Info.ShowBinaryFieldsInDrilldown.Scope == SettingScope.Global
                    };
                    myShowBinaryFieldsInDrilldown.ValueChanging += (sender, e) => { Info.ShowBinaryFieldsInDrilldown.Value = e.Value; };
                }

                return myShowBinaryFieldsInDrilldown;
            }
        }
        #region Properties

        /// <summary>
        /// Settings object shared with the other pages, assigned once in the constructor.
        /// </summary>
        private WarehouseRemoteServiceDataSourceInfo Info { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes an instance of WarehouseRemoteServiceAdvancedViewModel class
        /// </summary>
        /// <param name="info">The <see cref="WarehouseRemoteServiceDataSourceInfo"/> instance used when creating this view model.</param>
        /// <param name="header">The heading of this view model.</param>
        /// <param name="caption">The caption of this view model.</param>
        public WarehouseRemoteServiceAdvancedViewModel(WarehouseRemoteServiceDataSourceInfo info,
                                           string header,
                                           string caption)
            : base(header, caption)
        {

            // Info is read only when a property is first accessed, not here.
            Info = info;
        }

        #endregion
    }
}
