using System.Reflection;
using System.Windows;

namespace TalbeTia.UI.Controls
{
    /// <summary>
    /// Base of the windows that draw their own content under the standard caption.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class CustomWindow : Window
    {
    }
}
