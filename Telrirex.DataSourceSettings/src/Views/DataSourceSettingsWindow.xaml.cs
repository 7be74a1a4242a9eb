/*
 * Code-behind for the data source settings dialog, a ribbon window owned by the Excel window that
 * works through a DataSourcesViewModel. The constructor subscribes SetEnabled to a mediator
 * notification so other code can disable the window, and the Closed handler removes it. The Closed
 * handler also clears the application's merged dictionaries and logs how long the window was open,
 * timed from Loaded, and whether it was cancelled. Before saving or testing a connection, the NAV
 * client folder text is copied from the NavGeneralView into its view model. OK checks any C/FRONT
 * temp directory first and closes with a true dialog result.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using TalbeTia;
using TalbeTia.UI.Windows;
using Telrirex.Data.Shared.Nav;
using Telrirex.DataSourceSettings.ViewModels;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Telemetry.Models;

namespace Telrirex.DataSourceSettings.Views
{
    [Obfuscation(Exclude = true)]
    public partial class DataSourceSettingsWindow : TelrirexRibbonWindow
    {
        /// <summary>
        /// If DataContext is not a DataSourcesViewModel, each read builds a new one bound to this
        /// window instead of reusing one.
        /// </summary>
        private DataSourcesViewModel ViewModel
            => this.DataContext as DataSourcesViewModel ?? new DataSourcesViewModel(this);

        /// <summary>
        /// Created and started in the Loaded handler; the Closed handler stops and reads it, so it
        /// expects Loaded to have run.
        /// </summary>
        private Stopwatch Stopwatch { get; set; }

        public DataSourceSettingsWindow()
        {
            Mediator.Instance.RegisterAction(MediatorNotifications.SetDataSourceSettingsEnabled, new Action<bool>(this.SetEnabled));

            this.InitializeComponent();

            this.Loaded += DataSourceSettingsWindow_Loaded;
            // Setting the native owner to the Excel window handle is what lets CenterOwner center
            // the dialog over Excel.
            WindowInteropHelper helper = new WindowInteropHelper(this);
            helper.Owner = ExcelContext.Instance.Handle;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        /// <summary>
        /// Writes the text box's current text straight into ClientPath so Save and TestConnection
        /// use what is typed; does nothing when no NavGeneralView is in the current content.
        /// </summary>
        private void UpdateNavClientPath()
        {
            var view = this.GetNavGeneralView(this.ContentControl);
            if (view != null)
            {
                var vm = view.DataContext as NavGeneralViewModel;
                if (vm != null)
                {
                    vm.ClientPath.Value = view.ClientFolderTextBox.Text;
                }
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first NavGeneralView in child
        /// order, or null for null input or no match.
        /// </summary>
        private NavGeneralView GetNavGeneralView(DependencyObject o)
        {
            if (o == null)
            {
                return null;
            }

            if ((o as NavGeneralView) != null)
            {
                return o as NavGeneralView;
            }
            else
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
                {
                    var controlElement = VisualTreeHelper.GetChild(o, i);
                    var view = this.GetNavGeneralView(controlElement) as NavGeneralView;
                    if (view != null)
                    {
                        return view;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true when no directory is set; returns false after showing a message when the
        /// directory does not exist or is not a local path.
        /// </summary>
        private bool CheckCFrontTempFilePath(NavCFrontDataSourceInfo info)
        {
            if (!string.IsNullOrEmpty(info.CFrontTempFilesDirectory))
            {
                if (!Directory.Exists(info.CFrontTempFilesDirectory) ||
                    !FileUtility.PathIsLocal(info.CFrontTempFilesDirectory))
                {
                    TelrirexMessageBoxNoHeader.Show(StringResources.InvalidCFrontTempFilesDirectoryMessage, this);
                    return false;
                }
            }

            return true;
        }

        private void SetEnabled(bool value)
        {
            this.IsEnabled = value;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            NavCFrontDataSourceInfo info = this.ViewModel.CurrentDataSource.Info as NavCFrontDataSourceInfo;
            
            if (info != null)
            {
                if (!this.CheckCFrontTempFilePath(info))
                {
                    // Failed validation, return.
                    return;
                }
            }

            // When this flag is set, OK neither updates the client path nor saves, but still
            // closes with a true result.
            if (!TelrirexDataSourceSettings.DataSources.IsConfigureAIAuthorAssist)
            {
                this.UpdateNavClientPath();
                this.ViewModel.Save();
            }

            this.DialogResult = true;

            this.Close();
        }

        private void DataSourceSettingsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.Stopwatch = new Stopwatch();
            this.Stopwatch.Start();
        }

        /// <summary>
        /// Running these prompts on ContentRendered shows them only after the window has drawn its
        /// content.
        /// </summary>
        private void DataSourceSettingsWindow_ContentRendered(object sender, EventArgs e)
        {
            this.ViewModel.ShowAddDataSource();
            this.ViewModel.ShowImport();
        }

        private void DataSourceWindow_Closed(object sender, EventArgs e)
        {
            Mediator.Instance.UnregisterAction(MediatorNotifications.SetDataSourceSettingsEnabled, new Action<bool>(this.SetEnabled));
            // This clears the merged dictionaries of the whole application's resources, not just
            // this window's.
            Application.Current.Resources.MergedDictionaries.Clear();
            this.Stopwatch.Stop();
            // The last argument is true when the window closed without OK, meaning a DialogResult
            // of false or null.
            ExcelAddInTelemetryManager.Instance.Log(new WindowEvent("DataSourceSettings", this.Stopwatch.Elapsed.TotalSeconds, this.DialogResult != true));
        }

        private void DataSourceWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                TelrirexHelpManager.ShowHelp(TelrirexHelpTopics.DataSourceSettings);
            }
        }

        private void TestConnectionButton_Click(object sender, RoutedEventArgs e)
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("DataSourceSettings_TestConnection"));
            this.UpdateNavClientPath();
            this.ViewModel.CurrentDataSource.TestConnection(this);

            this.SetLoggedInStatus();
        }

        private void SetLoggedInStatus()
        {
            // If no authentication page exists, nothing is checked or saved. Otherwise the type
            // matching the current authentication type refreshes its logged-in state, and the
            // settings are saved even when no type matches.
            IPageViewModel page = this.ViewModel.CurrentDataSource.Pages.FirstOrDefault(a => a is NavWebServiceAuthenticationViewModel);
            NavWebServiceAuthenticationViewModel authenticationPage = page as NavWebServiceAuthenticationViewModel;

            if (authenticationPage != null)
            {
                ((NavWebServiceAuthenticationTypeViewModel)authenticationPage.AuthenticationTypes
                    .FirstOrDefault(a => a.AuthenticationType == authenticationPage.CurrentAuthenticationType.Value.AuthenticationType))?
                    .CheckLoggedInStatus();

                this.ViewModel.Save();
            }
        }
    }
}
