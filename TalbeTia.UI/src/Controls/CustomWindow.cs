using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using TalbeTia.UI.Extensions;

namespace TalbeTia.UI.Controls
{
    /// <summary>
    /// Base of the windows that draw their own content under the standard caption.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class CustomWindow : Window
    {
        /// <summary>
        /// Every descendant of type T under the given element.
        /// </summary>
        public IEnumerable<T> FindVisualChildren<T>(DependencyObject parent)
            where T : DependencyObject
        {
            return parent.FindVisualChildren<T>();
        }

        public bool IsMaximized => WindowState == WindowState.Maximized;
    }
}
