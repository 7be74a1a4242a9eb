/*
 * Tray pop-up window that owns one report options window and hands it the run-all callback. Close
 * requests are turned into hiding while HideOnClose is true. Only the Close method here clears
 * that flag, after removing the message hook, so a real close goes through. The hook is added once
 * the native handle exists and blocks system move commands. Each time the window becomes visible,
 * its position is divided by the scale factor while the chosen screen edge stays anchored. The
 * Exit menu item only raises TrayWindowExitRequested.
 */
namespace Telrirex.TrayApplication.Views
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.ComponentModel;
    using System.Reflection;
    using System.Windows.Interop;
    using System.Windows.Controls;
    using System.Collections.Generic;

    using GartaDex;
    using Telrirex.Telemetry.Models;

    using TalbeTia;
    using TalbeTia.UI.Extensions;
    using TalbeTia.UI.Views;
    using TalbeTia.UI.Windows;
    using Telrirex.TrayApplication.ViewModels;


    [Obfuscation(Exclude = true)]
    internal partial class TrayWindow : JetWindow
    {
        public EventHandler TrayWindowExitRequested;

        public ReportOptionsWindow ReportOptionsWindow { get; private set; }

        public bool IsOnScreenLeft { get; set; }
        public bool IsOnScreenTop { get; set; }
        private bool HideOnClose { get; set; }

        public TrayWindow(Action<List<ReportRunViewModel>> onRunAllReportsRequested)
        {
            JetLogger.Instance.Log();

            // The check runs before InitializeComponent, so no window is built without a callback
            // for the options window.
            if (onRunAllReportsRequested is null)
            {
                throw new ArgumentNullException(nameof(onRunAllReportsRequested));
            }

            InitializeComponent();
            this.Title = Program.ApplicationTitle;
            this.HideOnClose = true;
            // One options window is created per tray window and reused, since that window hides
            // instead of closing.
            this.ReportOptionsWindow = new ReportOptionsWindow { RunAllReportsRequested = onRunAllReportsRequested };

            TelemetryManager.Instance.Log(new WindowEvent("TrayWindow_Open"));
        }

        public void Close()
        {
            JetLogger.Instance.Log();

            // A zero handle means SourceInitialized has not run, so there is no hook to remove.
            if (this.Handle != IntPtr.Zero)
            {
                HwndSource source = HwndSource.FromHwnd(this.Handle);
                source?.RemoveHook(WndProc);
            }

            this.HideOnClose = false;
            base.Close(); //Triggers Window_Closing.
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            JetLogger.Instance.Log();

            if (this.HideOnClose)
            {
                this.Hide();
                e.Cancel = true;
            }
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            JetLogger.Instance.Log();

            HwndSource source = HwndSource.FromHwnd(this.Handle);
            source?.AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const int WM_SYSCOMMAND = 0x112;
            const int SC_MOVE = 0xF010;

            switch (msg)
            {
                case WM_SYSCOMMAND:
                    // The system uses the low four bits of wParam internally, so they are masked
                    // off before the comparison with SC_MOVE.
                    int command = wParam.ToInt32() & 0xfff0;

                    //Prevent the window from being moved.
                    if (command == SC_MOVE)
                    {
                        // Marking the message handled stops default processing, so move requests
                        // from the system menu or title bar have no effect.
                        handled = true;
                    }
                    break;
            }

            return IntPtr.Zero;
        }

        private void MenuItemExit_Click(object sender, RoutedEventArgs e)
        {
            JetLogger.Instance.Log();

            this.TrayWindowExitRequested?.Invoke(this, EventArgs.Empty);
        }

        private void ListViewScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer     = sender as ScrollViewer;
            if (scrollViewer != null)
            {
                // Delta is positive when the wheel turns away from the user, so subtracting it
                // scrolls up: an offset of 300 with a delta of 120 becomes 180. Handling the event
                // stops the default wheel scrolling from also moving the view.
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
                e.Handled = true;
            }
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Visible && this.TryGetScalingFactor(out System.Windows.Point scaleFactor))
            {
                // A scale of exactly 1 leaves the horizontal position untouched.
                if (scaleFactor.X != 1) //If the position on screen was chosen while the last adjusted DPI was different, the window should be repositioned for the new DPI.
                {
                    if (this.IsOnScreenLeft)
                    {
                        this.Left /= scaleFactor.X;
                    }
                    else
                    {
                        // This keeps the right edge anchored: Left 1700, Width 200 and scale 1.25
                        // give (1700 + 200) / 1.25 - 200 = 1320.
                        double calculatedLeft = this.Left + this.Width;
                        calculatedLeft /= scaleFactor.X;
                        calculatedLeft -= this.Width;
                        this.Left = calculatedLeft;
                    }
                }

                if (scaleFactor.Y != 1)
                {
                    if (this.IsOnScreenTop)
                    {
                        this.Top /= scaleFactor.Y;
                    }
                    else
                    {
                        // This keeps the bottom edge anchored in the same way: Top 900, Height 300
                        // and scale 1.5 give (900 + 300) / 1.5 - 300 = 500.
                        double calculatedTop = this.Top + this.Height;
                        calculatedTop /= scaleFactor.Y;
                        calculatedTop -= this.Height;
                        this.Top = calculatedTop;
                    }
                }
            }
        }
    }
}
