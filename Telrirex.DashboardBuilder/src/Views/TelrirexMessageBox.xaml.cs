/*
 * Modal message box that shows a view model's caption, message and buttons and returns the Data of
 * the chosen button. A button click records that button and closes with DialogResult true. On
 * activation the first default button found in the visual tree gets focus. Window_Closing falls
 * back to the first cancel button when the box closes without a result.
 */
using TalbeTia.UI.Controls;
using Telrirex.DashboardBuilder.ViewModels;
using GartaDex;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Telrirex.DashboardBuilder.Views
{
    [Obfuscation(Exclude = true)]
	internal partial class TelrirexMessageBox : CustomWindow
    {
        private MessageBoxButtonViewModel SelectedButton { get; set; }

        private TelrirexMessageBox()
		{
			InitializeComponent();
            Activated += (sender, e) => OnActivated(sender, e);
        }

        /// <summary>
        /// Returns the clicked button's Data only when ShowDialog reports true; in every other
        /// case, including closing from the window frame, the result stays null.
        /// </summary>
        public static object Show(string message, string caption, params MessageBoxButtonViewModel[] buttons)
        {
            object result = null;
            TelrirexMessageBox box = new TelrirexMessageBox();
			box.DataContext = new TelrirexMessageBoxViewModel(message, caption, buttons);
			box.Owner = Application.Current.MainWindow;

			if (box.ShowDialog() == true)
            {
                result = box.SelectedButton.Data;
            }
            return result;
        }

        private void OnActivated(object sender, System.EventArgs e)
        {
            foreach (Button button in this.FindVisualChildren<Button>(this))
            {
                if (button.IsDefault)
                {
                    button.Focus();
                    // Stops at the first match, so only the first default button in depth-first
                    // order gets focus.
                    break;
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            SelectedButton = button.DataContext as MessageBoxButtonViewModel;
            this.DialogResult = true;
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Only runs for closes not started by a button click, since Button_Click sets
            // DialogResult first.
            if (DialogResult == null)
            {
                TelrirexMessageBoxViewModel vm = this.DataContext as TelrirexMessageBoxViewModel;
                if (vm != null)
                {
                    foreach (MessageBoxButtonViewModel button in vm.Buttons)
                    {
                        if (button.IsCancel)
                        {
                            SelectedButton = button;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks the tree depth-first, yielding each matching child before its own descendants; a
        /// null parent yields nothing.
        /// </summary>
        private IEnumerable<T> FindVisualChildren<T>(DependencyObject parentObject) where T : DependencyObject
        {
            if (parentObject != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parentObject); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(parentObject, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    // Recursion continues into every child, matching or not, so buttons nested
                    // inside other elements are found.
                    foreach (T descendant in this.FindVisualChildren<T>(child))
                    {
                        yield return descendant;
                    }
                }
            }
        }
    }
}
