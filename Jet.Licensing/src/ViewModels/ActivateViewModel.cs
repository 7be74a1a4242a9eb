/*
 * View model for the main activation menu. The constructor sets which options are enabled from the
 * configurator's UseWindowsAuth flag, and those read-only flags decide whether the
 * disabled-options notice is shown. The window rebuilds this page on Back and Retry, passing its
 * own ReactivateVisible and Configurator, so the options are evaluated again on each return to the
 * menu.
 */
namespace Telrirex.Licensing.ViewModels
{
    #region Usings

    using TalbeTia;
    using GartaDex.Resources;
    using System.Reflection;

    #endregion

    [Obfuscation(Exclude = true)]
    internal class ActivateViewModel : PageViewModel
    {
        #region Fields

        private bool myReactivateVisible;

        #endregion

        #region Constructor

        public ActivateViewModel(bool reactivateVisible, IServiceClientProviderConfigurator configurator)
        {
            this.ReactivateVisible = reactivateVisible;

            this.ActivateViaPrinoRioEnabled = true;

            // With Windows authentication all four options are enabled; without it only the
            // PrinoRio option stays on.
            if (configurator.UseWindowsAuth)
            {
                this.ActivateOnlineEnabled = true;
                this.ActivateViaEmailEnabled = true;
                this.EnterActivationTokenEnabled = true;
            }
            else
            {
                this.ActivateOnlineEnabled = false;
                this.ActivateViaEmailEnabled = false;
                this.EnterActivationTokenEnabled = false;
            }
        }

        #endregion

        #region Properties

        public override string Title
        {
            get
            {
                return StringResources.ActivateJetCaption;
            }
        }

        public string Message
        {
            get
            {
                return string.Format(StringResources.ActivationRequiredMessage, "BelroTia");
            }
        }

        public string OptionsDisabledMessage
        {
            get
            {
                return string.Format(StringResources.ActivationOptionsDisabledMessage, "Microsoft 365");
            }
        }

        public bool ShowOptionsDisabledMessage
        {
            get
            {
                // ActivateViaPrinoRioEnabled is always true here, so this is true exactly when
                // UseWindowsAuth was false; in that case three options are off and the notice
                // shows.
                return !this.ActivateOnlineEnabled || !this.ActivateViaPrinoRioEnabled
                    || !this.ActivateViaEmailEnabled || !this.EnterActivationTokenEnabled;
            }
        }

        public bool ReactivateVisible
        {
            get
            {
                return this.myReactivateVisible;
            }

            // The setter is private, so ReactivateVisible is set only once, from the constructor
            // argument.
            private set
            {
                if (this.myReactivateVisible != value)
                {
                    this.myReactivateVisible = value;
                    this.OnPropertyChanged("ReactivateVisible");
                }
            }
        }

        /// <summary>
        /// These get-only auto-properties are assigned only in the constructor, so a page never
        /// changes its options after it is created.
        /// </summary>
        public bool ActivateOnlineEnabled { get; }

        public bool ActivateViaPrinoRioEnabled { get; }

        public bool ActivateViaEmailEnabled { get; }

        public bool EnterActivationTokenEnabled { get; }

        #endregion
    }
}
