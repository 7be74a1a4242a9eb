using System;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;

namespace TalbeTia.UI.Windows
{
    /// <summary>
    /// Base of the product's WPF windows.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class JetWindow : Window
    {
        /// <summary>
        /// The native window handle, for owning message boxes and other native windows. Zero until
        /// the window has been shown (or its handle created).
        /// </summary>
        public IntPtr Handle => new WindowInteropHelper(this).Handle;
    }

    /// <summary>
    /// The Telrirex name of <see cref="JetWindow"/>.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class TelrirexWindow : JetWindow
    {
    }

    /// <summary>
    /// Base of the windows that carry a ribbon at the top.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class JetRibbonWindow : JetWindow
    {
    }

    /// <summary>
    /// The Telrirex name of <see cref="JetRibbonWindow"/>.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class TelrirexRibbonWindow : JetRibbonWindow
    {
    }
}
