/*
 * Shows the database schema literals dialog for an `AdoDataSourceInfo` through the static
 * `ShowConfigLiterals`. The view model asks for the window to close by raising `CloseRequested`,
 * and the Cancel button closes it with a `false` result.
 */
using TalbeTia.UI.Windows;
using Telrirex.Data.Shared.Ado;
using Telrirex.DataSourceSettings.ViewModels;
using GartaDex.Resources;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Telrirex.DataSourceSettings.Views
{
    /// <summary>
    /// Interaction logic for ConfigureLiteralsWindow.xaml
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal partial class ConfigureLiteralsWindow : JetWindow
    {
        #region Constructors
        /// <summary>
        /// Private, so instances are created only by `ShowConfigLiterals`, which also sets the data
        /// context and owner.
        /// </summary>
        private ConfigureLiteralsWindow()
        {
            InitializeComponent();
            Title = StringResources.DatabaseSchemaLiteralsCaption;
        }
        #endregion

        #region Public Methods
        public static bool? ShowConfigLiterals(AdoDataSourceInfo info, Window owner)
        {
            var windowViewModel = new ConfigureLiteralsWindowViewModel(info);
            var window = new ConfigureLiteralsWindow()
            {
                DataContext = windowViewModel,
                Owner = owner
            };

            // The handler is attached before `ShowDialog` because `ShowDialog` blocks until the
            // window closes. Any close request from the view model counts as success.
            windowViewModel.CloseRequested += (s, e) =>
            {
                window.DialogResult = true;
                window.Close();
            };

            // Returns `true` after a close request from the view model and `false` after Cancel;
            // closing the window any other way leaves the value set by WPF.
            return window.ShowDialog();
        }
        #endregion

        #region Events
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        #endregion
    }
}
