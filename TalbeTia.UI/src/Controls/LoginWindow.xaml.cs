/*
 * A modal login dialog that can only be built through Create. Create binds a view model holding
 * the data source name, user id and password, and keeps the window topmost. After ShowDialog the
 * caller reads UserId and Password back, and OK or Cancel decides DialogResult.
 */
using System.Windows;
using System.Windows.Input;
using TalbeTia.UI.ViewModels;
using TalbeTia.UI.Windows;

namespace TalbeTia.UI.Controls
{
    [System.Reflection.Obfuscation(Exclude = true)]
    partial class LoginWindow
    {
        /// <summary>
        /// Null when DataContext is not a LoginWindowViewModel.
        /// </summary>
        public string UserId
        {
            get { return ViewModel?.UserId; }
        }

        public string Password
        {
            get { return ViewModel?.Password; }
        }

        private LoginWindowViewModel ViewModel
        {
            get { return DataContext as LoginWindowViewModel; }
        }

        private Cursor SavedCursor { get; set; }

        private LoginWindow()
        {
            InitializeComponent();
            Loaded += LoginWindow_Loaded;
        }

        public static LoginWindow Create(string dataSourceName, string userId, string password)
        {
            var viewModel = new LoginWindowViewModel(dataSourceName, userId, password);

            var loginWindow =
                new LoginWindow
                {
                    DataContext = viewModel,
                    Topmost = true
                };

            return loginWindow;
        }

        /// <summary>
        /// DialogResult is set before Close so ShowDialog returns it. Afterwards, the window Cursor
        /// value captured on load becomes the app-wide override cursor.
        /// </summary>
        private void Close(bool result)
        {
            DialogResult = result;
            Close();
            Mouse.OverrideCursor = SavedCursor;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close(true);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close(false);
        }

        /// <summary>
        /// Clears any app-wide override cursor so the normal pointer shows over the dialog.
        /// </summary>
        private void LoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            SavedCursor = Cursor;
            Mouse.OverrideCursor = null;
        }
    }
}
