/*
 * Holds one dropdown option: an id, a display name, an optional tooltip and a disabled flag, all
 * exposed through lower-case property names.
 */
using System.Reflection;

namespace PririNor.Web.Areas.DataSources.Models
{
    [Obfuscation(Exclude = true)]
    public class DropdownItemViewModel
    {
        public string id { get; set; }

        public string name { get; set; }

        public string tooltip { get; set; }

        public bool isDisabled { get; set; }

        public DropdownItemViewModel()
        {
        }

        /// <summary>
        /// Tooltip defaults to null and disabled to false, so a call with two arguments builds an
        /// enabled item with no tooltip.
        /// </summary>
        public DropdownItemViewModel(string id, string name, string tooltip = null, bool disabled = false)
        {
            this.id = id;
            this.name = name;
            this.tooltip = tooltip;
            this.isDisabled = disabled;
        }
    }
}
