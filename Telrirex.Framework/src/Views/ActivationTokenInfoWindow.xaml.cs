/*
 * Dialog that shows activation token details in a scroll viewer and closes on its button.
 */
using TalbeTia.UI.Windows;
using System.Windows;
using Microsoft.Win32;
using Telrirex.Framework;
using System.Windows.Controls;

namespace Telrirex.Framework.Views
{
    internal partial class ActivationTokenInfoWindow : JetWindow
    {
        public ActivationTokenInfoWindow()
        {
            InitializeComponent();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Subtracting the vertical scroll bar width keeps the control inside the visible area,
            // so it does not force horizontal scrolling.
            ActivationTokenInfoControl.Width = ScrollViewer.ActualWidth - SystemParameters.VerticalScrollBarWidth;
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
