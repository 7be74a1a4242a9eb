/*
 * Hosts the caption editor's main window. It loads assemblies, registers for mediator messages and
 * gives the error handler its window handle, then routes save and close commands to the
 * CaptionEditorViewModel held in DataContext. Closing is blocked while the view model is busy, and
 * when captions have changed a Yes/No/Cancel prompt decides. Choosing Yes starts a save and
 * cancels the close, and the SaveCompleted handler closes the window once the save reports
 * success. Save is enabled only when no checked value-caption row in the editor grid shows a
 * validation error.
 */
using System;
using System.Windows;
using TalbeTia.UI;
using TalbeTia.UI.Windows;
using System.Windows.Input;
using Telrirex.CaptionEditor.ViewModels;
using GartaDex.Resources;
using TalbeTia;
using System.Windows.Interop;
using GartaDex;
using Telrirex.Services.Shared.AssemblyLoading;

namespace Telrirex.CaptionEditor
{
    /// <summary>
    /// Interaction logic for CaptionEditorWindow.xaml
    /// </summary>
    public partial class CaptionEditorWindow : Window
    {
        /// <summary>
        /// Set only after a successful save started from the close prompt, so the repeated
        /// Window_Closing lets the window close even if the view model still reports busy.
        /// </summary>
        private bool AllowClose { get; set; }
        private DateTime LoadStart { get; set; }

        /// <summary>
        /// Win32 handle created in the constructor; the error handler reads it as the owner for
        /// error dialogs.
        /// </summary>
        IntPtr Handle { get; }

        public CaptionEditorWindow()
        {
            LoadStart = DateTime.Now;

            AssemblyLoader.Load();

            InitializeComponent();

            // Mediator Message notifications are shown as information boxes; the registration is
            // removed again in Window_Closed.
            Mediator.Instance.RegisterAction(MediatorNotifications.Message, new Action<string>(HandleNotification));

            // EnsureHandle creates the native window before it is shown, so errors raised during
            // startup already have an owner window.
            Handle = new WindowInteropHelper(this).EnsureHandle();

            ErrorHandler.GetOwnerHandle = () => Handle;
        }

        /// <summary>
        /// Walks from data source to company, language and table, then to the selected field; a
        /// null at any level yields null rather than an exception.
        /// </summary>
        private FieldCaptionViewModel GetCurrentFieldViewModel()
        {
            var captionEditorViewModel = DataContext as CaptionEditorViewModel;
            if (captionEditorViewModel == null)
            {
                return null;
            }
            var connectionViewModel = captionEditorViewModel.CurrentDataSource?.CurrentCompany;
            if (connectionViewModel == null)
            {
                return null;
            }
            var tableViewModel = connectionViewModel.CurrentLanguage?.CurrentTable;
            if (tableViewModel == null)
            {
                return null;
            }
            return tableViewModel.CurrentField;
        }

        /// <summary>
        /// Returns the value used for CancelEventArgs.Cancel in Window_Closing: true keeps the
        /// window open and false lets it close. If there are no changes it returns false at once.
        /// </summary>
        private bool PromptToSave()
        {
            var dcontext = DataContext as CaptionEditorViewModel;

            if (dcontext != null && dcontext.CaptionsHaveChanged())
            {
                var result = JetMessageBoxNoHeader.Show(StringResources.CaptionsHaveChangedMessage, this,
                    JetDialogIcon.Question, null, null, StringResources.CaptionsHaveChangedCaption,
                    JetDialogButtons.Yes | JetDialogButtons.No | JetDialogButtons.Cancel);

                if (result == JetDialogResult.Yes)
                {
                    // Invalid value captions on the current field are dropped before saving. The
                    // close is cancelled here and issued again by
                    // CaptionEditorViewModel_SaveCompleted once the save succeeds.
                    GetCurrentFieldViewModel()?.RemoveInvalidValueCaptions();
                    dcontext.SaveCompleted += CaptionEditorViewModel_SaveCompleted;
                    dcontext.Save(false);
                    return true;
                }
                else if (result == JetDialogResult.Cancel)
                {
                    // Cancel keeps the window open with the unsaved changes intact.
                    return true;
                }
                else if (result == JetDialogResult.No)
                {
                    //Do nothing
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// The grid virtualizes rows, so ContainerFromItem returns null for off-screen items. Such
        /// items are scrolled into view and looked up again, and a row that still has no container
        /// counts as valid.
        /// </summary>
        private bool ValuesAreValid()
        {
            var currentField = GetCurrentFieldViewModel();
            if (currentField != null)
            {
                foreach (var valueCaption in currentField.ValueCaptions)
                {
                    var row = ValueCaptionEditor.ValueCaptionEditorGrid.ItemContainerGenerator.ContainerFromItem(valueCaption) as System.Windows.Controls.DataGridRow;
                    if(row == null)
                    {
                        ValueCaptionEditor.ValueCaptionEditorGrid.UpdateLayout();
                        ValueCaptionEditor.ValueCaptionEditorGrid.ScrollIntoView(valueCaption);
                        row = ValueCaptionEditor.ValueCaptionEditorGrid.ItemContainerGenerator.ContainerFromItem(valueCaption) as System.Windows.Controls.DataGridRow;
                    }
                    if (row != null && System.Windows.Controls.Validation.GetHasError(row))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private void HandleNotification(string message)
        {
            // Invoke marshals the call to the window's UI thread, so mediator messages can be
            // raised from any thread.
            Dispatcher.Invoke(new Action(() =>
            {
                JetMessageBoxNoHeader.Show(message, this, JetDialogIcon.Information, null, null, null, JetDialogButtons.Ok);
            }));
        }

        private void Restore()
        {
            // Toggles the state: maximized becomes normal, and any other state, normal or
            // minimized, becomes maximized.
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        #region Event Handlers

        private void SaveCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var dataContext = DataContext as CaptionEditorViewModel;
            if (dataContext != null)
            {
                // Disabled while busy or while a checked value-caption row has a validation error.
                // Without a view model, CanExecute keeps its default of false.
                e.CanExecute = !dataContext.IsBusy && ValuesAreValid();
            }
        }

        private void SaveCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var dataContext = DataContext as CaptionEditorViewModel;
            if (dataContext != null)
            {
                // The explicit save passes true, while the save started from the close prompt
                // passes false.
                dataContext.Save(true);
            }
        }

        private void CloseCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Closing is allowed when there is no view model; otherwise it is allowed only while
            // the view model is not busy.
            e.CanExecute = true;
            var dataContext = DataContext as CaptionEditorViewModel;
            if (dataContext != null)
            {
                e.CanExecute = !dataContext.IsBusy;
            }
        }

        private void CloseCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var dataContext = DataContext as CaptionEditorViewModel;
            if (dataContext != null)
            {
                // While busy, closing is blocked unless a successful save set AllowClose;
                // otherwise the save prompt decides.
                e.Cancel = dataContext.IsBusy ? !AllowClose : PromptToSave();
            }
        }

        private void CaptionEditorViewModel_SaveCompleted(object sender, Shared.EventArgs<bool> e)
        {
            // Runs on the application dispatcher, because DataContext and Close must be used on
            // the UI thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var dataContext = DataContext as CaptionEditorViewModel;
                if (dataContext != null)
                {
                    // Unsubscribing keeps a later save from closing the window; each Yes answer in
                    // PromptToSave subscribes once more.
                    dataContext.SaveCompleted -= CaptionEditorViewModel_SaveCompleted;
                }

                // A failed save (false) leaves the window open with its changes.
                if (e.Data)
                {
                    AllowClose = true;
                    Close();
                }

            }));
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Mediator.Instance.UnregisterAction(MediatorNotifications.Message, this);
        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            Restore();
        }

        private void HeaderRowBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove runs first so the custom header moves the window; a double click then
            // toggles the maximized state.
            DragMove();

            if (e.ClickCount == 2)
            {
                Restore();
            }
        }

        #endregion
    }
}
