/*
 * A context menu styled from the JetContextMenuStyle resource when that key is found, and a menu
 * item type that adds nothing to MenuItem.
 */
using System.Windows;
using System.Windows.Controls;

namespace TalbeTia.UI.Controls
{
    public class JetContextMenu : ContextMenu
    {
        #region Constructor

        public JetContextMenu()
        {
            this.Style = this.TryFindResource("JetContextMenuStyle") as Style;
        }

        #endregion
    }

    public class JetContextMenuItem : MenuItem
    {
        #region Constructor

        public JetContextMenuItem() { }

        #endregion
    }
}
