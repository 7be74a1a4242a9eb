using System;
using System.Reflection;
using System.Windows;

namespace TalbeTia.UI.Windows
{
    /// <summary>
    /// The product's message box: the title is shown in the window caption and as a bold header
    /// above the message. Returns the button the user chose.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class JetMessageBox
    {
        protected JetMessageBox()
        {
        }

        public static JetDialogResult Show(string message, Window owner = null, JetDialogIcon template = JetDialogIcon.Default, string helpUrl = null,
            JetDialogResult? defaultResult = null, string title = null, JetDialogButtons button = JetDialogButtons.OK)
        {
            return MessageBoxWindow.Show(message, owner, IntPtr.Zero, template, helpUrl, defaultResult, title, button, true, false, out _);
        }

        public static JetDialogResult Show(string message, IntPtr handle, JetDialogIcon dialogIcon = JetDialogIcon.Default, string helpUrl = null,
            JetDialogResult? defaultResult = null, string caption = null, JetDialogButtons buttons = JetDialogButtons.OK)
        {
            return MessageBoxWindow.Show(message, null, handle, dialogIcon, helpUrl, defaultResult, caption, buttons, true, false, out _);
        }
    }

    /// <summary>
    /// The Telrirex name of <see cref="JetMessageBox"/>.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class TelrirexMessageBox : JetMessageBox
    {
        protected TelrirexMessageBox()
        {
        }
    }

    /// <summary>
    /// A message box that shows the message alone, without the bold header; the title only goes
    /// to the window caption. The overloads with <c>out bool showAgain</c> add a "don't show this
    /// message again" box and report false when it was ticked.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class JetMessageBoxNoHeader
    {
        protected JetMessageBoxNoHeader()
        {
        }

        public static JetDialogResult Show(string message, Window owner = null, JetDialogIcon icon = JetDialogIcon.Default, string helpUrl = null,
            JetDialogResult? defaultResult = null, string title = null, JetDialogButtons buttons = JetDialogButtons.OK)
        {
            return MessageBoxWindow.Show(message, owner, IntPtr.Zero, icon, helpUrl, defaultResult, title, buttons, false, false, out _);
        }

        public static JetDialogResult Show(string message, IntPtr handle, JetDialogIcon dialogIcon = JetDialogIcon.Default, string helpUrl = null,
            JetDialogResult? defaultResult = null, string caption = null, JetDialogButtons buttons = JetDialogButtons.OK)
        {
            return MessageBoxWindow.Show(message, null, handle, dialogIcon, helpUrl, defaultResult, caption, buttons, false, false, out _);
        }

        public static JetDialogResult Show(string message, out bool showAgain, IntPtr handle, JetDialogIcon dialogIcon = JetDialogIcon.Default, string helpUrl = null,
            JetDialogResult? defaultResult = null, string caption = null, JetDialogButtons buttons = JetDialogButtons.OK)
        {
            return MessageBoxWindow.Show(message, null, handle, dialogIcon, helpUrl, defaultResult, caption, buttons, false, true, out showAgain);
        }
    }

    /// <summary>
    /// The Telrirex name of <see cref="JetMessageBoxNoHeader"/>.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class TelrirexMessageBoxNoHeader : JetMessageBoxNoHeader
    {
        protected TelrirexMessageBoxNoHeader()
        {
        }
    }
}
