/*
 * Code-behind that only loads its XAML-defined layout through InitializeComponent and adds no
 * behaviour of its own.
 */
namespace Telrirex.Licensing.Views
{
    #region Usings

    using System.Reflection;
    using System.Windows.Controls;

    #endregion

    [Obfuscation(Exclude = true)]
    internal partial class ActivateUserControl : UserControl
    {
        #region Constructor

        public ActivateUserControl()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
