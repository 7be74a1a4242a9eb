/*
 * Builds a modal message dialog entirely in code and returns the button it was closed with. The
 * constructor docks rows into a DockPanel: the buttons, the show-again box and the help link go to
 * the bottom (each later one sits above the earlier), the icon goes to the left, the bold title
 * goes to the top, and the message fills what is left. While it adds the buttons, it also picks
 * the default button and the answer that closing without a button gives. Show creates the window,
 * picks its owner, runs ShowDialog and then reads Result, falling back to that closing answer.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using GartaDex.Resources;
using Image = System.Windows.Controls.Image;

namespace TalbeTia.UI.Windows
{
    /// <summary>
    /// The dialog behind <see cref="JetMessageBox"/> and <see cref="JetMessageBoxNoHeader"/>: an
    /// icon, the message, an optional help link and "don't show again" box, and the buttons.
    /// </summary>
    internal sealed class MessageBoxWindow : JetWindow
    {
        /// <summary>
        /// Null unless askShowAgain is set, in which case ShowAgain stays true.
        /// </summary>
        private readonly CheckBox myShowAgainCheckBox;
        /// <summary>
        /// The answer given when the dialog closes without a button click; it stays None when the
        /// flags name no Yes, No, OK or Cancel button.
        /// </summary>
        private JetDialogResult myCancelResult = JetDialogResult.None;

        private MessageBoxWindow(string message, string title, JetDialogIcon icon, string helpUrl, JetDialogResult? defaultResult,
            JetDialogButtons buttons, bool showHeader, bool askShowAgain)
        {
            Title = title ?? string.Empty;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            MaxWidth = 640;

            var root = new DockPanel { Margin = new Thickness(12) };
            var buttonPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 12, 0, 0),
                HorizontalAlignment = (buttons & JetDialogButtons.LeftAligned) != 0 ? HorizontalAlignment.Left : HorizontalAlignment.Right
            };
            // Docked first, so it sits lowest; the later bottom rows stack above it.
            Dock(root, buttonPanel, System.Windows.Controls.Dock.Bottom);

            if (askShowAgain)
            {
                myShowAgainCheckBox = new CheckBox { Content = StringResources.DoNotShowThisMessageAgainMessage, Margin = new Thickness(0, 12, 0, 0) };
                Dock(root, myShowAgainCheckBox, System.Windows.Controls.Dock.Bottom);
            }

            // A non-empty helpUrl must be an absolute URI, because new Uri throws on a relative
            // one; the link opens it through the shell.
            if (!string.IsNullOrEmpty(helpUrl))
            {
                var link = new Hyperlink(new Run(StringResources.MoreInformationCaption)) { NavigateUri = new Uri(helpUrl) };
                link.RequestNavigate += (sender, e) => Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
                Dock(root, new TextBlock(link) { Margin = new Thickness(0, 12, 0, 0) }, System.Windows.Controls.Dock.Bottom);
            }

            var iconSource = GetIcon(icon);
            if (iconSource != null)
            {
                Dock(root, new Image { Source = iconSource, Width = 32, Height = 32, Margin = new Thickness(0, 0, 12, 0), VerticalAlignment = VerticalAlignment.Top }, System.Windows.Controls.Dock.Left);
            }

            // With no header, or with an empty title, the title still appears in the caption.
            if (showHeader && !string.IsNullOrEmpty(title))
            {
                Dock(root, new TextBlock { Text = title, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 8) }, System.Windows.Controls.Dock.Top);
            }

            // Added last and not docked, so the panel's last-child fill gives the message the
            // remaining space.
            root.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MinWidth = 240 });

            // With no defaultResult, the first button added becomes the default; with one given,
            // only the matching button is the default, and none is if it is not shown.
            var first = defaultResult == null;
            // This array sets the on-screen order, left to right: Yes, No, OK, Cancel.
            foreach (var (flag, result, caption) in new[]
            {
                (JetDialogButtons.Yes, JetDialogResult.Yes, StringResources.YesCaption),
                (JetDialogButtons.No, JetDialogResult.No, StringResources.NoCaption),
                (JetDialogButtons.OK, JetDialogResult.OK, "OK"),
                (JetDialogButtons.Cancel, JetDialogResult.Cancel, StringResources.CancelCaption)
            })
            {
                if ((buttons & flag) == 0)
                {
                    continue;
                }

                var button = AddButton(buttonPanel, caption);
                button.Tag = result;
                button.IsDefault = first || defaultResult == result;
                first = false;
                button.Click += (sender, e) => Close(result);
                // Escape and the close box give Cancel when there is one, else No, else OK.
                if (myCancelResult != JetDialogResult.Cancel && result != JetDialogResult.Yes)
                {
                    // For YesNoCancel this sets No, then Cancel; for YesNo it ends as No; for Yes
                    // alone it stays None.
                    myCancelResult = result;
                }
            }

            if ((buttons & JetDialogButtons.CopyDetailsToClipboard) != 0)
            {
                // The copy button has no Tag and does not close the dialog.
                AddButton(buttonPanel, StringResources.DetailsCaption).Click += (sender, e) => Clipboard.SetText(message ?? string.Empty);
            }

            foreach (Button button in buttonPanel.Children)
            {
                // A lone button is also the cancel button, so Escape works even with only OK;
                // otherwise only the button tagged with myCancelResult is.
                button.IsCancel = buttonPanel.Children.Count == 1 || Equals(button.Tag, myCancelResult);
            }

            Content = root;
        }

        /// <summary>
        /// The button the dialog was closed with; closing it any other way gives the Cancel, No or
        /// OK answer, in that order of preference.
        /// </summary>
        public JetDialogResult Result { get; private set; } = JetDialogResult.None;

        /// <summary>
        /// False only when the user ticked "don't show this message again".
        /// </summary>
        public bool ShowAgain => myShowAgainCheckBox?.IsChecked != true;

        /// <summary>
        /// Shows the dialog modally over the owner window, or over the native owner handle when no
        /// window is given.
        /// </summary>
        public static JetDialogResult Show(string message, Window owner, IntPtr ownerHandle, JetDialogIcon icon, string helpUrl,
            JetDialogResult? defaultResult, string title, JetDialogButtons buttons, bool showHeader, bool askShowAgain, out bool showAgain)
        {
            var window = new MessageBoxWindow(message, title, icon, helpUrl, defaultResult, buttons, showHeader, askShowAgain);
            // The owner window counts only once its handle exists; otherwise the native handle is
            // tried, then the screen centre.
            if (owner != null && new WindowInteropHelper(owner).Handle != IntPtr.Zero)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else if (ownerHandle != IntPtr.Zero)
            {
                new WindowInteropHelper(window).Owner = ownerHandle;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            window.ShowDialog();
            showAgain = window.ShowAgain;
            // None means the dialog was closed by the close box or the system, so YesNo closed
            // that way returns No.
            return window.Result == JetDialogResult.None ? window.myCancelResult : window.Result;
        }

        private void Close(JetDialogResult result)
        {
            // Result is set before closing so that Show can read it after ShowDialog returns.
            Result = result;
            Close();
        }

        private static Button AddButton(Panel panel, string caption)
        {
            // Buttons are appended, so the order of AddButton calls is the order on screen.
            var button = new Button { Content = caption, MinWidth = 75, Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(8, 2, 8, 2) };
            panel.Children.Add(button);
            return button;
        }

        private static void Dock(DockPanel panel, UIElement element, System.Windows.Controls.Dock dock)
        {
            DockPanel.SetDock(element, dock);
            panel.Children.Add(element);
        }

        private static BitmapSource GetIcon(JetDialogIcon icon)
        {
            Icon systemIcon;
            // Aliases such as Default, Alert and Stop share these values and so match these cases;
            // Success reuses the information picture.
            switch (icon)
            {
                case JetDialogIcon.Information:
                case JetDialogIcon.Success:
                    systemIcon = SystemIcons.Information;
                    break;
                case JetDialogIcon.Warning:
                    systemIcon = SystemIcons.Warning;
                    break;
                case JetDialogIcon.Error:
                    systemIcon = SystemIcons.Error;
                    break;
                case JetDialogIcon.Question:
                    systemIcon = SystemIcons.Question;
                    break;
                default:
                    // None gets no image, and the constructor then docks no icon.
                    return null;
            }

            // Int32Rect.Empty converts the whole system icon into a WPF bitmap.
            return Imaging.CreateBitmapSourceFromHIcon(systemIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
