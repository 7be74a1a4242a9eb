/*
 * Settings view model that adds nothing to the base, for pages whose view needs only the partial
 * view name.
 */
using System.Reflection;

namespace PririNor.Web.Areas.Settings.Models
{
    [Obfuscation(Exclude = true)]
    public class DefaultSettingsViewModel : SettingsViewModelBase
    {
        public DefaultSettingsViewModel() : base()
        {
        }

        public DefaultSettingsViewModel(string partialViewName)
            : base(partialViewName)
        {
        }
    }
}
