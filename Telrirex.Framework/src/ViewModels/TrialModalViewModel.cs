/*
 * Backs a trial dialog. The trial state, read once at construction, chooses the bold caption, the
 * body caption and whether starting a trial is allowed. Two commands open a purchase link or start
 * the trial. The class raises no change notifications.
 */
using TalbeTia;
using System;
using System.Windows.Input;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Telemetry.Models;

namespace Telrirex.Framework.ViewModels
{
    internal class TrialModalViewModel
    {
        public bool IsStartTrialButtonEnabled => TrialType == TrialType.PreTrial;
        public string TrialCaptionBold
        {
            get
            {
                if (TrialType == TrialType.PreTrial)
                    return string.Format(StringResources.TrialModalCaptionPreTrialBold, 60);
                // An active trial shows the whole days left, which is the end date minus now
                // truncated by TimeSpan.Days, so 5 days 20 hours shows 5. Any type other than
                // PreTrial and ActiveTrial gets the expired text.
                if (TrialType == TrialType.ActiveTrial)
                    return string.Format(StringResources.TrialModalCaptionActiveTrialBold, (JetTrialVersionRegistryKey.GetTrialVersionEndDate() - DateTime.UtcNow).Days);
                else
                    return StringResources.TrialModalCaptionExpiredTrialBold;
            }
        }

        public string TrialCaption
        {
            get
            {
                if (TrialType == TrialType.PreTrial)
                    return StringResources.TrialModalCaptionPreTrial;
                if (TrialType == TrialType.ActiveTrial)
                    return StringResources.TrialModalCaptionActiveTrial;
                else
                    return StringResources.TrialModalCaptionExpiredTrial;
            }
        }

        public string TrialWindowTitle
        {
            get { return string.Format(StringResources.JetBasicsTrialCaption, "Jet Basics"); }
        }



        /// <summary>
        /// Read from ProductManager once, when the instance is created. StartTrial updates
        /// ProductManager but not this value, so the captions and the button keep their earlier
        /// state on this instance.
        /// </summary>
        public TrialType TrialType { get; } = ProductManager.Instance.TrialType;
        private JetTrialVersionRegistryKey JetTrialVersionRegistryKey { get; set; } = new JetTrialVersionRegistryKey();

        public TrialModalViewModel()
        {
            OpenLinkCommand = new Command(OpenLink);
            StartTrialCommand = new Command(StartTrial);
        }

        private void OpenLink()
        {
            string url = "https://vendor.example/promos/jet-basics/upgrade-to-belrotia/?utm_source=jet-basics&utm_medium=software&utm_campaign=Software%20-%20Jet%20Basics&utm_content=upgrade";
            // The click is logged before the launch, so it is recorded even if the link cannot be
            // opened; a Win32Exception from Process.Start is ignored.
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("PurchaseBelroTia", false), false);

            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url));
            }
            catch (System.ComponentModel.Win32Exception)
            {
            }
        }

        private void StartTrial()
        {
            // Passes the same 60 shown in the pre-trial caption, then has ProductManager recompute
            // its trial type.
            JetTrialVersionRegistryKey.CreateTrialVersionRegistryKeys(60);
            ProductManager.Instance.UpdateTrialType();
        }

        public RelayCommandBase OpenLinkCommand { get; private set; }
        public ICommand StartTrialCommand { get; }
    }
}
