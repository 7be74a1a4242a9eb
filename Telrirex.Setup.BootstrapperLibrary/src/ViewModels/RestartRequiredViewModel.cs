/*
 * Page with the restart caption that always enables Next and hides the required-fields tag.
 */
using Telrirex.Setup.BootstrapperLibrary.Resources;

namespace Telrirex.Setup.BootstrapperLibrary.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    class RestartRequiredViewModel : PageViewModelBase
    {
        public override bool IsNextEnabled
        {
            get { return true; }
        }

        public RestartRequiredViewModel()
            : base(BootstrapperResources.RestartRequiredCaption)
        {
            this.IsRequiredFieldsTagVisible = false;
        }
    }
}
