/*
 * Code-behind for the data source views: it edits ADO connection strings through the COM data link
 * dialog, fills connection-string password boxes without showing the stored value, and asks the
 * bound view model to reload its database lists when a combo box drops down. Each handler chooses
 * what to do from the type of the event parameter or the sender's data context. For the connection
 * command, CanExecute runs first; Executed then reads the view model's current string, shows the
 * dialog and writes the edited string back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telrirex.Configuration.Console.ViewModels.Ado;
using Telrirex.Configuration.Console.ViewModels.Cubes;
using Telrirex.Configuration.Console.ViewModels.Nav;
using GartaDex;
using System.Runtime.InteropServices;
using Interop.MSDASC;

namespace Telrirex.Configuration.Console.Views
{
    /// <summary>
    /// Interaction logic for DataSourcesControl.xaml
    /// </summary>
    internal partial class DataSourcesControl : PasswordControlBase
    {
        /// <summary>
        /// Routed command owned by FrameworkElement; the CanExecute handler below enables it only
        /// for an AdoDataSourceViewModel parameter, which Executed then uses.
        /// </summary>
        public static RoutedUICommand ConnectionConfigurationCommand =
            new RoutedUICommand("A command used to open the data configuration dialog.",
                                "ConnectionConfigurationCommand",
                                typeof(FrameworkElement));

        public DataSourcesControl()
        {
            InitializeComponent();
        }

        private void ConnectionConfigurationCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = e.Parameter is AdoDataSourceViewModel;
        }

        private void ConnectionConfigurationCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            JetLogger.Instance.Log();

            // Example: http://msdn.microsoft.com/en-us/library/ms131281.aspx
            var adoDataSourceViewModel = e.Parameter as AdoDataSourceViewModel;
            if (adoDataSourceViewModel != null)
            {
                // A null or empty string opens a blank PromptNew dialog; any other string is
                // loaded into a new ADO connection so that the dialog opens with the current
                // settings.
                var currentConnectionString = adoDataSourceViewModel.GetConnectionString();
                // Creates the COM object registered under this CLSID and casts it to DataLinks,
                // which supplies both prompt methods.
                var links = (DataLinks)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("2206CDB2-19C1-11D1-89E0-00C04FD7A829")));
                ADODB._Connection connection;
                if (String.IsNullOrEmpty(currentConnectionString))
                {
                    connection = (ADODB._Connection)links.PromptNew();
                }
                else
                {
                    connection = (ADODB.Connection)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00000514-0000-0010-8000-00AA006D2EA4")));
                    connection.ConnectionString = currentConnectionString;
                    // PromptEdit takes its argument by ref as object, so the typed connection has
                    // to be held in an object variable first.
                    object connectionObject = connection;    // needed to allow usage as ref parameter
                    if (!links.PromptEdit(ref connectionObject))
                    {
                        // When PromptEdit returns false, nothing is written back; setting null
                        // makes the check below skip the save.
                        connection = null;
                    }
                }

                if (connection != null)
                {
                    try
                    {
                        adoDataSourceViewModel.SetConnectionString(connection.ConnectionString);
                    }
                    finally
                    {
                        // Runs even if SetConnectionString throws, so the COM connection is
                        // released on every path that reaches the save.
                        Marshal.ReleaseComObject(connection);
                    }
                }
            }
        }

        private void ConnectionStringPasswordBox_Loaded(object sender, RoutedEventArgs e)
        {
            JetLogger.Instance.Log();

            var passwordBox = (PasswordBox)sender;
            var dataSource = (ConnectionStringSettingViewModel)passwordBox.DataContext;
            // The stored value is never copied into the box: a non-empty value shows a fixed
            // placeholder and an empty one shows nothing. The direct cast throws if the data
            // context is not a ConnectionStringSettingViewModel.
            if (String.IsNullOrEmpty(dataSource.Value))
            {
                passwordBox.Password = String.Empty;
            }
            else
            {
                passwordBox.Password = "XXXXXX";
            }
        }

        private void DatabaseCombo_DropDownOpened(object sender, EventArgs e)
        {
            JetLogger.Instance.Log();

            var comboBox = (ComboBox)sender;
            var dataContext = comboBox.DataContext;
            // The first matching view-model type wins; a data context of none of these types
            // leaves the list unchanged.
            if (comboBox.DataContext is NavCFrontDataSourceViewModel)
            {
                ((NavCFrontDataSourceViewModel)dataContext).ReloadDatabases();
            }
            else if (comboBox.DataContext is NavSqlDataSourceViewModel)
            {
                // Two combo boxes can share a NavSqlDataSourceViewModel context, so the control
                // name chooses which list to reload; any other name reloads the general database
                // list.
                if (((ComboBox)sender).Name == "ApplicationDatabaseComboBox")
                {
                    ((NavSqlDataSourceViewModel)dataContext).ReloadApplicationDatabases();
                }
                else
                {
                    ((NavSqlDataSourceViewModel)dataContext).ReloadDatabases();
                }
            }
            else if (comboBox.DataContext is WarehouseDataSourceViewModel)
            {
                ((WarehouseDataSourceViewModel)dataContext).ReloadDatabases();
            }
            else if (comboBox.DataContext is CubeDataSourceViewModel)
            {
                ((CubeDataSourceViewModel)dataContext).ReloadDatabases();
            }
        }

        private void DynamicsDbComboBox_DropDownOpened(object sender, EventArgs e)
        {
            JetLogger.Instance.Log();

            var comboBox = (ComboBox)sender;
            var dataContext = comboBox.DataContext;
            if (comboBox.DataContext is GpDataSourceViewModel)
            {
                ((GpDataSourceViewModel)dataContext).ReloadDynamicsDbs();
            }
        }

        private void ConnectionStringPasswordBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            JetLogger.Instance.Log();

            var pwdBox = sender as PasswordBox;
            if (pwdBox != null && pwdBox.DataContext != null)
            {
                // ReSharper disable once ConditionIsAlwaysTrueOrFalse
                var connectionString = pwdBox.DataContext as ConnectionStringSettingViewModel;
                // ReSharper disable once ConditionIsAlwaysTrueOrFalse
                if (connectionString != null && String.IsNullOrEmpty(connectionString.Value))
                {
                    pwdBox.Password = String.Empty;
                }
                else
                {
                    pwdBox.Password = "XXXXXX";
                }
            }
        }
    }
}
