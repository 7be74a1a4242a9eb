/*
 * WPF user control that gives a window minimize, maximize/restore and close caption buttons,
 * acting on whichever Window is assigned to ParentWindow. Four dependency properties hold the
 * target window and three visibility flags so they can be set or bound from XAML. Each click
 * handler reads ParentWindow at click time and passes it to SystemCommands, so the property must
 * be set before a button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace TalbeTia.UI.Controls
{
    /// <summary>
    /// Interaction logic for CaptionButtonsControl.xaml
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public partial class CaptionButtonsControl : UserControl
    {
        /// <summary>
        /// Registered as a dependency property rather than a plain field so markup can assign or
        /// bind the target window.
        /// </summary>
        private static readonly DependencyProperty ParentWindowProperty = DependencyProperty.Register("ParentWindow", typeof(Window), typeof(CaptionButtonsControl), new FrameworkPropertyMetadata(), null);
        /// <summary>
        /// Empty metadata supplies no default, so this flag and the two below read false until
        /// something sets them.
        /// </summary>
        private static readonly DependencyProperty IsMinVisibleProperty = DependencyProperty.Register("IsMinVisible", typeof(bool), typeof(CaptionButtonsControl), new PropertyMetadata(), null);
        private static readonly DependencyProperty IsMaxVisibleProperty = DependencyProperty.Register("IsMaxVisible", typeof(bool), typeof(CaptionButtonsControl), new PropertyMetadata(), null);
        private static readonly DependencyProperty IsCloseVisibleProperty = DependencyProperty.Register("IsCloseVisible", typeof(bool), typeof(CaptionButtonsControl), new PropertyMetadata(), null);
        public Window ParentWindow
        {
            get
            {
                return (Window)GetValue(ParentWindowProperty);
            }
            set
            {
                SetValue(ParentWindowProperty, value);
            }
        }

        public bool IsMinVisible
        {
            get
            {
                return (bool)GetValue(IsMinVisibleProperty);
            }
            set
            {
                SetValue(IsMinVisibleProperty, value);
            }
        }
        public bool IsMaxVisible
        {
            get
            {
                return (bool)GetValue(IsMaxVisibleProperty);
            }
            set
            {
                SetValue(IsMaxVisibleProperty, value);
            }
        }
        public bool IsCloseVisible
        {
            get
            {
                return (bool)GetValue(IsCloseVisibleProperty);
            }
            set
            {
                SetValue(IsCloseVisibleProperty, value);
            }
        }


        /// <summary>
        /// InitializeComponent loads the companion XAML, which is expected to wire the click
        /// handlers below.
        /// </summary>
        public CaptionButtonsControl()
        {
            InitializeComponent();
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            SystemCommands.CloseWindow(ParentWindow);
        }
        /// <summary>
        /// Toggles the window state: a maximized window is restored and the early return stops it
        /// from being maximized again, while a normal window is maximized, so two clicks return it
        /// to where it started.
        /// </summary>
        private void MaximizeButton_Click(object sender, RoutedEventArgs e)
        {
            if (ParentWindow.WindowState == WindowState.Maximized)
            {
                SystemCommands.RestoreWindow(ParentWindow);
                return;
            }

            SystemCommands.MaximizeWindow(ParentWindow);
        }
        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(ParentWindow);
        }
    }
}
