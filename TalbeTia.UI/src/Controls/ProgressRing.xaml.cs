/*
 * Code-behind for a progress ring whose content comes entirely from XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace TalbeTia.UI.Controls
{
    public partial class ProgressRing : UserControl
    {
        public ProgressRing()
        {
            InitializeComponent();
        }
    }
}
