/*
 * Binds the Report Assist page to two values: the pane's visibility, held by AiAssistManager, and
 * the end-of-trial flag, which JetSettings stores inverted.
 */
using System.Reflection;
using TalbeTia;
using Telrirex.AI;
using GartaDex.Resources;

namespace Telrirex.Settings.ViewModels
{
    /// <summary>
    /// The Report Assist page: its pane and its end-of-trial message.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class AIViewModel : PageViewModel
    {
        public AIViewModel() : base(StringResources.AISettingsPageHeader, StringResources.ConfigureReportAssistCaption)
        {
        }

        public bool ShowReportAssistPane
        {
            get => AiAssistManager.IsAIPaneVisible();
            set
            {
                // The manager only toggles, so the setter compares first; writing the current
                // value would otherwise flip the pane to the opposite state.
                if (value != AiAssistManager.IsAIPaneVisible())
                {
                    AiAssistManager.ToggleAIPaneVisibility();
                    OnPropertyChanged(nameof(ShowReportAssistPane));
                }
            }
        }

        public bool ShowEndOfTrialMessage
        {
            get => !JetSettings.Instance.DoNotShowAIReportAssistEndOfTrialMessage;
            set
            {
                // Stored as a do-not-show flag, so true here writes false.
                JetSettings.Instance.DoNotShowAIReportAssistEndOfTrialMessage = !value;
                OnPropertyChanged(nameof(ShowEndOfTrialMessage));
            }
        }
    }
}
