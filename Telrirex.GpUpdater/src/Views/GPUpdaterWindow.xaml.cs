/*
 * Code-behind for the updater's main wizard window. It creates the GpUpdaterViewModel, makes the
 * window the owner for the model's dialogs and for ErrorHandler, and routes unhandled dispatcher
 * exceptions to an error dialog. Routed command handlers ask the view model whether Run, Cancel,
 * next page, previous page or view log may run, then call it. A PropertyChanged listener swaps
 * which grid row stretches while a run is in progress. The listener is removed when the window
 * closes.
 */
using TalbeTia.UI;
using TalbeTia.UI.Windows;
using Telrirex.GpUpdater.Resources;
using Telrirex.GpUpdater.ViewModels;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Telrirex.GpUpdater.Views
{
    /// <summary>
    /// Interaction logic for GPUpdaterWindow.xaml
    /// </summary>
    public partial class GPUpdaterWindow : Window
    {
        /// <summary>
        /// Holds the Win32 handle captured in the constructor, which ErrorHandler reads to parent
        /// its dialogs.
        /// </summary>
        private IntPtr Handle { get; }

        public GPUpdaterWindow()
        {
            InitializeComponent();

            // This handler is attached to the application-wide dispatcher, so it catches unhandled
            // exceptions from any UI-thread code, not just this window's.
            Application.Current.Dispatcher.UnhandledException += Dispatcher_UnhandledException;

            // Set view model
            GpUpdaterViewModel viewModel = new GpUpdaterViewModel();
            this.DataContext = viewModel;
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
            // Whenever the view model asks for an owner, this window is supplied so that dialogs
            // it opens stay parented to the window.
            viewModel.OwnerRequested += (sender, e) => e.Owner = this;

            // Unsubscribe events when to closing action is triggered.
            this.Closed += GPUpdaterWindow_Closed;

            // EnsureHandle creates the native window before it is shown, so the handle is valid
            // even if an error dialog appears during startup.
            Handle = new WindowInteropHelper(this).EnsureHandle();

            // Assign the Owner handle to the Error Handler.
            ErrorHandler.GetOwnerHandle = () => this.Handle;
        }

        #region Event Handlers

        private void Cancel_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.DataContext is GpUpdaterViewModel viewModel)
            {
                // When DataContext is not the view model, CanExecute keeps its default of false.
                // The same holds for the other CanExecute handlers below.
                e.CanExecute = !viewModel.IsCanceling;
            }
        }

        private void Cancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GpUpdaterViewModel viewModel = (GpUpdaterViewModel)this.DataContext;
            // The single Cancel command does double duty: it stops a running update, and when
            // nothing is running it closes the window.
            if (viewModel.IsRunning)
            {
                viewModel.Cancel();
            }
            else
            {
                this.Close();
            }
        }

        private void Run_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.DataContext == null)
            {
                return;
            }
            GpUpdaterViewModel gpUpdaterViewModel = (GpUpdaterViewModel)this.DataContext;
            e.CanExecute = gpUpdaterViewModel.CanRun();
        }

        private void Run_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string message = GpUpdaterResources.LogAddFriendlyNamesWarningMessage;
            // The update only starts once the user answers Yes to the warning. Any other result
            // leaves the view model untouched.
            TelrirexDialogResult warningResult = TelrirexMessageBoxNoHeader.Show(message, null, TelrirexDialogIcon.Warning, null, null, GpUpdaterResources.GpUpdaterTitle, TelrirexDialogButtons.YesNo);
            if (warningResult == TelrirexDialogResult.Yes)
            {
                GpUpdaterViewModel gpUpdaterViewModel = (GpUpdaterViewModel)this.DataContext;
                gpUpdaterViewModel.Run();
            }
        }

        private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled stops WPF from terminating the application, so the
            // error is shown and the UI keeps running.
            e.Handled = true;
            ErrorHandler.ShowError(e.Exception);
        }

        private void NextPage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.DataContext is GpUpdaterViewModel viewModel)
            {
                // Moving forward is blocked on the AddFeaturesViewModel page and during a run.
                // Moving back is blocked on the connection page and during a run.
                e.CanExecute = !(viewModel.CurrentView is AddFeaturesViewModel) && !viewModel.IsRunning;
            }
        }

        private void NextPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GpUpdaterViewModel gpUpdaterViewModel = (GpUpdaterViewModel)this.DataContext;
            gpUpdaterViewModel.NextView();
        }

        private void PreviousPage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.DataContext is GpUpdaterViewModel viewModel)
            {
                e.CanExecute = !(viewModel.CurrentView is GpConnectionViewModel) && !viewModel.IsRunning;
            }
        }

        private void PreviousPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GpUpdaterViewModel gpUpdaterViewModel = (GpUpdaterViewModel)this.DataContext;
            gpUpdaterViewModel.PreviousView();
        }

        private void ViewLog_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.DataContext is GpUpdaterViewModel viewModel)
            {
                e.CanExecute = viewModel.LogExists;
            }
        }

        private void ViewLog_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GpUpdaterViewModel gpUpdaterViewModel = (GpUpdaterViewModel)this.DataContext;
            gpUpdaterViewModel.ShowLogWindow();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsRunning" && sender is GpUpdaterViewModel viewModel)
            {
                if (viewModel.IsRunning)
                {
                    // While running, the content row shrinks to its natural size and the status
                    // row takes the remaining space. When the run ends, the split is reversed.
                    ContentRow.Height = GridLength.Auto;
                    StatusRow.Height = new GridLength(1, GridUnitType.Star);
                }
                else
                {
                    ContentRow.Height = new GridLength(1, GridUnitType.Star);
                    StatusRow.Height = GridLength.Auto;
                }
            }
        }

        private void GPUpdaterWindow_Closed(object sender, EventArgs e)
        {
            if (this.DataContext is GpUpdaterViewModel viewModel)
            {
                // Removes the listener attached in the constructor, so the view model no longer
                // refers back to this window through that event.
                viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }
        }

        #endregion
    }
}
