/*
 * Shows a modal progress dialog that runs work through its view model and closes when the view
 * model raises CloseRequested. Each ShowWindow overload builds a fresh window and view model. The
 * overloads differ only in how the owner is set: a WPF Window, a WinForms form through its handle,
 * or a raw window handle through WindowInteropHelper. The work is started from Loaded, so it does
 * not begin before the window appears, and the view model is disposed on Closed.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using TalbeTia.UI.ViewModels;
using TalbeTia.UI.Windows;

namespace TalbeTia.UI.Controls
{
    [System.Reflection.Obfuscation(Exclude = true)]
    partial class MultiThreadedProgressWindow
    {
        private MultiThreadedProgressWindow()
        {
            InitializeComponent();
            Loaded += MultiThreadedProgressWindow_Loaded;
            Closed += MultiThreadedProgressWindow_Closed;
        }

        public static bool? ShowWindow(string title, Action work, Action<Exception> exceptionHandler, Window owner)
        {
            MultiThreadedProgressWindow downloadWindow = new MultiThreadedProgressWindow();
            MultiThreadedProgressWindowViewModel viewModel = new MultiThreadedProgressWindowViewModel(title, work, exceptionHandler);
            viewModel.CloseRequested += downloadWindow.OnCloseRequested;
            downloadWindow.DataContext = viewModel;
            downloadWindow.Owner = owner;
            
            return downloadWindow.ShowDialog();
        }

        /// <summary>
        /// Uses the form's native handle as the owner of the WPF dialog.
        /// </summary>
        public static bool? ShowWindow(string title, Action work, Action<Exception> exceptionHandler, System.Windows.Forms.Form owner)
        {
            return ShowWindow(title, work, exceptionHandler, owner.Handle);
        }

        public static bool? ShowWindow(string title, Action work, Action<Exception> exceptionHandler, IntPtr ownerHandle)
        {
            MultiThreadedProgressWindow downloadWindow = new MultiThreadedProgressWindow();
            MultiThreadedProgressWindowViewModel viewModel = new MultiThreadedProgressWindowViewModel(title, work, exceptionHandler);
            viewModel.CloseRequested += downloadWindow.OnCloseRequested;
            downloadWindow.DataContext = viewModel;

            // Setting the helper's Owner assigns the native owner window before ShowDialog; the
            // helper itself is not kept.
            var wnd = new WindowInteropHelper(downloadWindow) { Owner = ownerHandle };

            return downloadWindow.ShowDialog();
        }

        private void OnCloseRequested(object sender, EventArgs e)
        {
            Close();
        }

        private void MultiThreadedProgressWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext is MultiThreadedProgressWindowViewModel vm)
            {
                vm.Start();
            }
        }

        /// <summary>
        /// Dispose runs after the window closes, whether CloseRequested closed it or something else
        /// did.
        /// </summary>
        private void MultiThreadedProgressWindow_Closed(object sender, EventArgs e)
        {
            if (DataContext is MultiThreadedProgressWindowViewModel vm)
            {
                vm?.Dispose();
            }
        }
    }
}
