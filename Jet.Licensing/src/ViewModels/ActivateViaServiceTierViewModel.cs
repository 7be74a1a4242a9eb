/*
 * View model for the service-tier activation page. It supplies the page title and a
 * settings-backed configurator. The window checks the configurator's Host and Port before it
 * queues an activation, and turns ProgressVisible on once both are valid.
 */
namespace Telrirex.Licensing.ViewModels
{
    #region Usings

    using TalbeTia;
    using GartaDex.Resources;
    using System.Reflection;

    #endregion

    [Obfuscation(Exclude = true)]
    internal class ActivateViaServiceTierViewModel : PageViewModel
    {
        #region Fields
        private bool myProgressVisible;

        #endregion

        #region Constructor

        public ActivateViaServiceTierViewModel()
        {
            // Nothing in this class enables ActivateEnabled after this.
            this.ActivateEnabled = false;
            this.ProgressVisible = false;
        }

        #endregion

        #region Properties

        public override string Title
        {
            get
            {
                return StringResources.ActivateViaServiceTierCaption;
            }
        }

        public IServiceClientProviderConfigurator Configurator { get; } = new JetSettingsServiceClientProviderConfiguration();

        public bool ProgressVisible
        {
            get
            {
                return this.myProgressVisible;
            }

            set
            {
                // Change notification is raised only when the value actually changes, so writing
                // the same value again does nothing.
                if (this.myProgressVisible != value)
                {
                    this.myProgressVisible = value;
                    this.OnPropertyChanged("ProgressVisible");
                }
            }
        }

        #endregion
    }
}
