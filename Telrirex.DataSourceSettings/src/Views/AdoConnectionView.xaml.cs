/*
 * Hosts the ADO connection settings and hands the ADO properties form to the view model when its
 * button is clicked.
 */
using Telrirex.DataSourceSettings.ViewModels;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Telrirex.DataSourceSettings.Views
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public partial class AdoConnectionView : UserControl
    {
        #region Constructors
        public AdoConnectionView()
        {
            InitializeComponent();
        }
        #endregion

        #region Events
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Gives the properties form the native handle of the WPF window containing this
            // control, so the form can use that window as its parent.
            var interopHelper = new WindowInteropHelper(Window.GetWindow(this));
            IntPtr parentHandle = interopHelper.Handle;
            (DataContext as AdoConnectionViewModel)?.ShowAdoPropertiesForm(parentHandle);
        }
        #endregion
    }
}
