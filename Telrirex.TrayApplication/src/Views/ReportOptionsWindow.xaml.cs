/*
 * Lets the user review the options of a batch of reports before running them. ShowWindow appends
 * reports to the view model, which the window uses as its DataContext. A collection-change handler
 * attaches every added option's lookup request to a handler that asks the selected report's
 * application for values and shows them in a modal filter window. Run all, Cancel and the close
 * button all hide the window instead of closing it. Hiding disposes each report's application,
 * optionally passes the reports to RunAllReportsRequested, and then empties the list so the window
 * can be shown again.
 */
namespace Telrirex.TrayApplication.Views
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.ComponentModel;
    using System.Reflection;
    using System.Collections.Specialized;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    using GartaDex;
    using Telrirex.Telemetry.Models;

    using TalbeTia.UI;
    using TalbeTia.UI.Views;
    using TalbeTia.UI.ViewModels;
    using TalbeTia.UI.Windows;

    using Telrirex.TrayApplication.ViewModels;

    [Obfuscation(Exclude = true)]
    internal partial class ReportOptionsWindow : JetWindow
    {
        /// <summary>
        /// This returns null if DataContext is replaced with another type. The members below rely
        /// on the view model set in the constructor.
        /// </summary>
        public ReportOptionsWindowViewModel ViewModel => this.DataContext as ReportOptionsWindowViewModel;

        public Action<List<ReportRunViewModel>> RunAllReportsRequested { get; set; }

        public ReportOptionsWindow()
        {
            this.InitializeComponent();

            var viewModel = new ReportOptionsWindowViewModel();
            // The handler is subscribed before any reports exist, so every option of every report
            // added later gets its lookup handler through Reports_CollectionChanged.
            viewModel.Reports.CollectionChanged += this.Reports_CollectionChanged;

            foreach (var r in viewModel.Reports)
            {
                foreach (var o in r.Options)
                {
                    o.LookupRequested += this.OptionLookupRequested;
                }
            }

            this.DataContext = viewModel;
        }

        public void ShowWindow(IEnumerable<ReportRunViewModel> reports)
        {
            // Topmost is set only around Show, so the window comes to the front when shown and
            // then stops staying above other windows.
            this.Topmost = true;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.AddReports(reports);
            this.Show();
            this.Topmost = false;
        }

        public void AddReports(IEnumerable<ReportRunViewModel> reports)
        {
            this.ViewModel.AddReports(reports);
        }

        private void HideWindow(bool isRunRequested)
        {
            this.Visibility = Visibility.Hidden;
            // The applications are disposed before the reports are handed to
            // RunAllReportsRequested.
            this.ViewModel.Reports.ForEach(r => r.NimbusApplication?.Dispose());

            if (isRunRequested)
            {
                // ToList copies the reports, so the callback's list is not emptied by the Clear
                // call below.
                this.RunAllReportsRequested(this.ViewModel.Reports.ToList());
            }

            this.ViewModel.Reports.Clear();
        }

        private void RunAllButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            TelemetryManager.Instance.Log(new ClickEvent("ReportOptionsWindow_Closing_RunAll"));
            this.HideWindow(isRunRequested: true);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            TelemetryManager.Instance.Log(new ClickEvent("ReportOptionsWindow_Closing_Cancel"));
            this.HideWindow(isRunRequested: false);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling keeps the window alive so it can be reused, which makes the title-bar
            // close button behave like Cancel.
            e.Cancel = true;
            TelemetryManager.Instance.Log(new ClickEvent("ReportOptionsWindow_Closing_CloseButton"));
            this.HideWindow(isRunRequested: false);
        }

        private void OptionLookupRequested(object sender, ReportOptionViewModel option)
        {
            TelemetryManager.Instance.Log(new ClickEvent("ReportOptionsWindow_OptionLookupRequested"));

            // The option's position is looked up in the run arguments' id array. Every option
            // value is passed as a string in display order, so the lookup sees the current values
            // of all options.
            int optionIndex = Array.IndexOf(this.ViewModel.SelectedReport.NimbusApplicationArgs.ReportOptionIds, option.Id);
            var options = this.ViewModel.SelectedReport.Options.Select(o => o.Value.ToString()).ToArray();
            var result = this.ViewModel.SelectedReport.NimbusApplication.PerformReportOptionLookup(optionIndex, options);

            // A failed lookup carries a serialized error, which is rebuilt into an exception and
            // shown. In that case the option value stays unchanged.
            if (result.Error != null)
            {
                var ex = result.Error.Deserialize();
                ErrorHandler.ShowError(ex);
                return;
            }

            //Set the filter lookup viewmodel and show the window.
            var filterLookupViewModel = new FilterLookupViewModel(option.Value, result.LookupResult.Values.ToRectangularArray(), new GartaDex.StringCollection(result.LookupResult.Headers.ToArray()), true);
            var filterLookupWindow = new FilterLookupWindow(filterLookupViewModel) { Topmost = true, WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this };

            // Only a confirmed dialog returns true. Cancelling or closing the dialog leaves
            // option.Value as it was.
            if (filterLookupWindow.ShowDialog() == true)
            {
                option.Value = filterLookupViewModel.Value;
            }
        }

        private void Reports_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add) //If a new report has been shown again, start listening to its lookup requests.
            {
                foreach (ReportRunViewModel r in e.NewItems)
                {
                    foreach (ReportOptionViewModel o in r.Options)
                    {
                        o.LookupRequested += this.OptionLookupRequested;
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove) //If a report has been closed, unsubscribe it from lookup requests.
            {
                foreach (ReportRunViewModel r in e.OldItems)
                {
                    foreach (ReportOptionViewModel o in r.Options)
                    {
                        o.LookupRequested -= this.OptionLookupRequested;
                    }
                }
            }
        }

        private void ReportOptionsGrid_CellGotFocus(object sender, RoutedEventArgs e)
        {
            // Focus landing on a cell puts that cell straight into edit mode. Focus on other
            // elements inside the grid is ignored.
            if (e.OriginalSource is DataGridCell)
            {
                this.ReportOptionsGrid.BeginEdit(e);
            }
        }

        private void ReportOptionsGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return inside the grid acts as Run all. Focus moves to the button first, and
                // then a Click event is raised on it as if it had been pressed.
                this.RunAllButton.Focus();
                e.Handled = true;
                this.RunAllButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, this.RunAllButton));
            }
        }
    }
}
