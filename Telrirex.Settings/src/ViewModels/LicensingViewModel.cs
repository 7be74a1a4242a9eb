using System.Reflection;
using Telrirex.Framework;
using Telrirex.Licensing.ViewModels;
using GartaDex.Resources;

namespace Telrirex.Settings.ViewModels
{
    /// <summary>
    /// The Licensing page: the details of the licence in use.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class LicensingViewModel : PageViewModel
    {
        public LicensingViewModel() : base(StringResources.LicensingSettingsPageHeader, StringResources.LicensingCaption)
        {
        }

        /// <summary>
        /// Read from the licence manager each time, so Refresh shows a licence activated since.
        /// </summary>
        public ActivationTokenInfoViewModel TokenInfo => new ActivationTokenInfoViewModel(LicenseManager.Instance.GetTokenCopy());
    }

    /// <summary>
    /// Takes the Licensing page's place while no licence is activated; the page's Activate button
    /// runs SettingsCommands.ActivateCommand.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class LicenseActivationRequiredViewModel : PageViewModel
    {
        public LicenseActivationRequiredViewModel() : base(StringResources.LicensingSettingsPageHeader, StringResources.LicensingCaption)
        {
        }
    }
}
