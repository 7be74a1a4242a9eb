/*
 * Dialog for creating a data source: it binds a view model built from the given users and marked
 * as shared, enables save only while the nested add model can save, and closes with DialogResult
 * true on save, or false with the view model cleared on close.
 */
using Telrirex.Configuration.Console.ViewModels;
using GartaDex;
using System.Collections.Generic;
using System.Windows.Input;

namespace Telrirex.Configuration.Console.Views
{
    internal partial class NewDataSourceWindow
    {
        public NewDataSourceViewModel NewDataSource { get; private set; }

        public NewDataSourceWindow(IEnumerable<UserViewModel> users)
        {
            InitializeComponent();

            NewDataSource = new NewDataSourceViewModel(users) { IsShared = true };
            DataContext = NewDataSource;
        }

        private void SaveCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The null check covers the close path, which clears NewDataSource before the window
            // closes.
            e.CanExecute = NewDataSource != null &&
                NewDataSource.AddNewDataSourceViewModel.CanSave;
        }

        private void SaveCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            JetLogger.Instance.Log();

            // Upstream code checks this property to decide if a change needs to be
            // applied or not
            DialogResult = true;

            Close();
        }

        private void CloseCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CloseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            JetLogger.Instance.Log();

            // Callers reading NewDataSource after a cancel get null.
            NewDataSource = null;
            DialogResult = false;

            Close();
        }
    }
}
