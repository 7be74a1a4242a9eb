/*
 * Tooltip that replaces the default theme style with the resource keyed ToolTipStyle.
 */
using System.Reflection;
using System.Windows.Controls;

namespace TalbeTia.UI.Controls
{
    [Obfuscation(Exclude = true)]
    public class JetToolTip : ToolTip
    {
        public JetToolTip()
        {
            OverridesDefaultStyle = true;
            // A missing key yields null, leaving Style unset.
            Style = TryFindResource("ToolTipStyle") as System.Windows.Style;
        }
    }
}
