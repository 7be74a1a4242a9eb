using System.Windows.Controls;
using GartaDex;

namespace Telrirex.Configuration.Console.Views
{
    /// <summary>
    /// Interaction logic for PagesControl.xaml
    /// </summary>
    public partial class PagesControl : UserControl
    {
        /// <summary>
        /// This class only loads its XAML and has no handlers of its own.
        /// </summary>
        public PagesControl()
        {
            InitializeComponent();
        }
    }
}
