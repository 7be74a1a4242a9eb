/*
 * Exposes Excel-related JetSettings values to the Excel settings page. Each property reads the
 * shared settings instance directly and raises a change notification after writing, so nothing is
 * cached here. Only the conditional formatting option is gated, by a flag passed in by whoever
 * creates the page.
 */
using System.Reflection;
using TalbeTia;
using GartaDex.Resources;

namespace Telrirex.Settings.ViewModels
{
    /// <summary>
    /// The Excel page: what a report keeps when it runs and which Excel messages are shown.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class ExcelViewModel : PageViewModel
    {
        public ExcelViewModel(bool canTogglePreserveConditionalFormatSetting) : base(StringResources.ExcelSettingsPageHeader, StringResources.ExcelCaption)
        {
            // Set once here and fixed for the page's life.
            CanTogglePreserveConditionalFormatting = canTogglePreserveConditionalFormatSetting;
        }

        /// <summary>
        /// False when the host cannot keep conditional formats; the option is then read-only.
        /// </summary>
        public bool CanTogglePreserveConditionalFormatting { get; }

        public bool PreserveConditionalFormatting
        {
            // Read straight from JetSettings, so the stored value is shown even when the option
            // cannot be changed.
            get => JetSettings.Instance.PreserveConditionalFormatting;
            set
            {
                // When toggling is not allowed the write is ignored and no change is announced,
                // leaving the stored setting as it was.
                if (CanTogglePreserveConditionalFormatting)
                {
                    JetSettings.Instance.PreserveConditionalFormatting = value;
                    OnPropertyChanged(nameof(PreserveConditionalFormatting));
                }
            }
        }

        public bool PreservePageBreaks
        {
            get => JetSettings.Instance.PreservePageBreaks;
            set
            {
                // Unlike the conditional formatting option, this setter and the ones below write
                // and notify even when the value is unchanged.
                JetSettings.Instance.PreservePageBreaks = value;
                OnPropertyChanged(nameof(PreservePageBreaks));
            }
        }

        public bool ShowCompatibilityModeMessage
        {
            get => JetSettings.Instance.ShowCompatibilityModeMessage;
            set
            {
                JetSettings.Instance.ShowCompatibilityModeMessage = value;
                OnPropertyChanged(nameof(ShowCompatibilityModeMessage));
            }
        }

        public bool ShowAutoFiltersMessage
        {
            get => JetSettings.Instance.ShowAutoFiltersMessage;
            set
            {
                JetSettings.Instance.ShowAutoFiltersMessage = value;
                OnPropertyChanged(nameof(ShowAutoFiltersMessage));
            }
        }

        public bool AlwaysRemoveAutoFilters
        {
            get => JetSettings.Instance.AlwaysRemoveAutoFilters;
            set
            {
                JetSettings.Instance.AlwaysRemoveAutoFilters = value;
                OnPropertyChanged(nameof(AlwaysRemoveAutoFilters));
            }
        }

        public bool ShowOverwriteSnippetMessage
        {
            get => JetSettings.Instance.ShowOverwriteSnippetMessage;
            set
            {
                JetSettings.Instance.ShowOverwriteSnippetMessage = value;
                OnPropertyChanged(nameof(ShowOverwriteSnippetMessage));
            }
        }
    }
}
