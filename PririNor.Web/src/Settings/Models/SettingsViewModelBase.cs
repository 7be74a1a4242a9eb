/*
 * Base for settings view models, holding the name of the partial view a model belongs to, set once
 * at construction.
 */
using System.Reflection;

namespace PririNor.Web.Areas.Settings.Models
{
    [Obfuscation(Exclude = true)]
    public abstract class SettingsViewModelBase
    {
        public SettingsViewModelBase() { }

        public SettingsViewModelBase(string partialViewName)
        {
            PartialViewName = partialViewName;
        }

        public string PartialViewName { get; private set; }
    }
}
