/*
 * Backs the General settings page with JetSettings values. Every getter reads the shared settings
 * instance, and the culture captured when the view model is built lets the page tell whether a
 * restart is needed.
 */
using System.Reflection;
using TalbeTia;
using GartaDex.Resources;

namespace Telrirex.Settings.ViewModels
{
    /// <summary>
    /// The General page: UI language, lookup limits, snippets folder and the customer experience
    /// improvement program.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class GeneralViewModel : PageViewModel
    {
        /// <summary>
        /// Captured once, when the view model is built; comparing against it rather than against
        /// the previous value means switching away and back again reports no change.
        /// </summary>
        private readonly string myOpeningCulture = JetSettings.Instance.UICulture;

        public GeneralViewModel() : base(StringResources.GeneralSettingsPageHeader, StringResources.GeneralCaption)
        {
        }

        public string UICulture
        {
            get => JetSettings.Instance.UICulture;
            set
            {
                // Only a real change is written and announced; UI culture and usage statistics
                // guard this way, while the lookup limits and snippet folder write on every set.
                if (JetSettings.Instance.UICulture != value)
                {
                    JetSettings.Instance.UICulture = value;
                    // CultureChanged is derived from UICulture but gets no notification of its own
                    // here.
                    OnPropertyChanged(nameof(UICulture));
                }
            }
        }

        /// <summary>
        /// True when the language differs from the one the window opened with; it takes effect
        /// after a restart.
        /// </summary>
        public bool CultureChanged => UICulture != myOpeningCulture;

        public int LookupValueLimit
        {
            get => JetSettings.Instance.LookupValueLimit;
            set
            {
                // No range check is made here; whatever value the binding supplies is stored.
                JetSettings.Instance.LookupValueLimit = value;
                OnPropertyChanged(nameof(LookupValueLimit));
            }
        }

        public int LookupScanLimit
        {
            get => JetSettings.Instance.LookupScanLimit;
            set
            {
                JetSettings.Instance.LookupScanLimit = value;
                OnPropertyChanged(nameof(LookupScanLimit));
            }
        }

        public string SnippetDirectory
        {
            get => JetSettings.Instance.SnippetDirectory;
            set
            {
                JetSettings.Instance.SnippetDirectory = value;
                OnPropertyChanged(nameof(SnippetDirectory));
            }
        }

        public bool EnableCustomerExperienceImprovementProgram
        {
            get => JetSettings.Instance.SendUsageStatistics;
            set
            {
                if (JetSettings.Instance.SendUsageStatistics != value)
                {
                    JetSettings.Instance.SendUsageStatistics = value;
                    OnPropertyChanged(nameof(EnableCustomerExperienceImprovementProgram));
                }
            }
        }
    }
}
