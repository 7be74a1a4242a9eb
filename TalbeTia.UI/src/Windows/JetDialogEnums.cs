using System;
using System.Reflection;

namespace TalbeTia.UI.Windows
{
    /// <summary>
    /// The button a message box was closed with.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum JetDialogResult
    {
        None,
        OK,
        Ok = OK,
        Cancel,
        Yes,
        No
    }

    /// <summary>
    /// The buttons a message box shows, combined as flags (Yes | No), and how they are laid out.
    /// </summary>
    [Flags]
    [Obfuscation(Exclude = true)]
    public enum JetDialogButtons
    {
        OK = 1,
        Ok = OK,
        Cancel = 2,
        Yes = 4,
        No = 8,
        OKCancel = OK | Cancel,
        YesNo = Yes | No,
        YesNoCancel = Yes | No | Cancel,
        /// <summary>Places the buttons on the left instead of the right.</summary>
        LeftAligned = 16,
        /// <summary>Adds a button that copies the message text to the clipboard.</summary>
        CopyDetailsToClipboard = 32
    }

    /// <summary>
    /// The icon a message box shows. Several names share one picture.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum JetDialogIcon
    {
        None,
        Information,
        Info = Information,
        /// <summary>The icon a message box shows when the caller names none.</summary>
        Default = Information,
        Warning,
        Alert = Warning,
        Exclamation = Warning,
        Error,
        Stop = Error,
        Question,
        Success,
        Ok = Success
    }
}
