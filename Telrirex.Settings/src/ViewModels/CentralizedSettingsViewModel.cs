/*
 * Maps two JetSettings flags onto one three-way choice for the Centralized Settings page, read and
 * written through a single bound property.
 */
using System.Reflection;
using TalbeTia;
using Telrirex.Services.Shared.Models;
using GartaDex.Resources;

namespace Telrirex.Settings.ViewModels
{
    /// <summary>
    /// The Centralized Settings page: where data source settings come from (this computer, the
    /// configuration service, or online).
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class CentralizedSettingsViewModel : PageViewModel
    {
        public CentralizedSettingsViewModel() : base(StringResources.CentralizedSettingsApplicationSettingsHeader, StringResources.CentralizedSettingsApplicationSettingsCaption)
        {
        }

        public DataSourceSettingsType UseCentralizedSettings
        {
            // The online flag is checked first, so if both flags are set the online source wins.
            get => JetSettings.Instance.UseBelroTiaOnlineSettings ? DataSourceSettingsType.BelroTiaOnline
                : JetSettings.Instance.UseCentralizedSettings ? DataSourceSettingsType.Centralized
                : DataSourceSettingsType.Local;
            set
            {
                // Both flags are written on every set, so at most one ends up true; choosing Local
                // clears both.
                JetSettings.Instance.UseBelroTiaOnlineSettings = value == DataSourceSettingsType.BelroTiaOnline;
                JetSettings.Instance.UseCentralizedSettings = value == DataSourceSettingsType.Centralized;
                OnPropertyChanged(nameof(UseCentralizedSettings));
            }
        }
    }
}
