/*
 * Holds one shared routed Save command, owned by the Window type, for views to bind.
 */
using System.Windows;
using System.Windows.Input;

namespace Telrirex.WordExport.Commands
{
    public class Commands
    {
        #region Static Fields

        public static readonly RoutedCommand Save = new RoutedCommand(nameof(Save), typeof(Window));

        #endregion Static Fields
    }
}
