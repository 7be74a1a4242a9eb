using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;

namespace TalbeTia.UI.Windows
{
    /// <summary>
    /// The small borderless window that shows what is being dragged. Once shown it follows the
    /// mouse pointer, and it hides itself when the left mouse button is released (the drop).
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class TelrirexDragWindow : Window
    {
        private const int LeftButton = 0x01;
        private const double PointerOffset = 12;

        private readonly DispatcherTimer myFollowTimer;

        public TelrirexDragWindow()
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Opacity = 0.8;
            Topmost = true;
            ShowActivated = false;
            IsHitTestVisible = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            // The drag loop blocks the caller, but it pumps messages, so the timer still runs.
            myFollowTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(15), DispatcherPriority.Input, (sender, e) => FollowPointer(), Dispatcher);
            myFollowTimer.Stop();
            IsVisibleChanged += (sender, e) => myFollowTimer.IsEnabled = IsVisible;
        }

        private void FollowPointer()
        {
            if ((GetAsyncKeyState(LeftButton) & 0x8000) == 0 || !GetCursorPos(out NativePoint point))
            {
                Hide();
                return;
            }

            Left = point.X + PointerOffset;
            Top = point.Y + PointerOffset;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct NativePoint
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out NativePoint point);

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int virtualKey);
    }
}
