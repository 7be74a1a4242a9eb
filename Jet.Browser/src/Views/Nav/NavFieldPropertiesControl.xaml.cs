/*
 * Code-behind for a field properties view with no logic beyond loading its XAML in the
 * constructor.
 */
using System.Windows.Controls;

namespace Telrirex.Browser.Views.Nav
{
    /// <summary>
    /// Interaction logic for NavFieldPropertiesControl.xaml
    /// </summary>
    public partial class NavFieldPropertiesControl : UserControl
    {
        public NavFieldPropertiesControl()
        {
            InitializeComponent();
        }
    }
}
