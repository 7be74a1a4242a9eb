/*
 * Dialog that inserts an OLAP pivot table or pivot chart into the workbook. On load it suggests
 * the active cell, using B2 instead of A1, and starts a stopwatch. OK or a double-click on a cube
 * row validates the location, closes the dialog, and inserts the pivot from the view model's
 * current data source and cube. A location on a report sheet is refused when it resolves to A1. OK
 * and Cancel log how long the window was open and whether it was cancelled.
 */
using TalbeTia;
using TalbeTia.UI.Windows;
using Telrirex.Excel;
using Telrirex.Excel.Shared.Interfaces;
using Telrirex.Framework.ViewModels;
using Telrirex.Services.Client;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Telemetry.Models;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using JetExcelShared = Telrirex.Excel.Shared;

namespace Telrirex.Framework.Views
{
    /// <summary>
    /// Interaction logic for CreatePivotTableWindow.xaml
    /// </summary>
    internal partial class CreatePivotTableWindow : JetWindow
    {
        /// <summary>
        /// Hard cast; it throws if the DataContext is not this view model.
        /// </summary>
        private ViewModels.CreatePivotTableViewModel ViewModel => (ViewModels.CreatePivotTableViewModel)DataContext;
        /// <summary>
        /// Chooses between chart and table for the title, the insert call, the cell on a new sheet
        /// and the telemetry name.
        /// </summary>
        private bool IncludeChart { get; }
        /// <summary>
        /// Created in Window_Loaded; the OK and Cancel handlers read it.
        /// </summary>
        private Stopwatch Stopwatch { get; set; }

        public CreatePivotTableWindow(bool includeChart)
        {
            InitializeComponent();
            IncludeChart = includeChart;
            Title = IncludeChart ? StringResources.InsertPivotChartCaption : StringResources.InsertPivotTableCaption;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Owning the dialog by the Excel window lets CenterOwner centre it over Excel.
            var helper = new System.Windows.Interop.WindowInteropHelper(this);
            helper.Owner = ExcelContext.Instance.Handle;
        }

        private void SetLocationAndClose()
        {
            if (TryValidateLocation(out string location))
            {
                ViewModel.Location = location;
                Close();
                // The dialog is closed before inserting, so it is already gone while the pivot is
                // built.
                InsertPivot();
            }
            else
            {
                // Selecting the rejected text lets the user overwrite it straight away.
                LocationTextBox.SelectAll();
                LocationTextBox.Focus();
            }
        }

        private void InsertPivot()
        {
            using(JetExcelShared.Interfaces.IJetRange pivotLocation = GetLocation())
            {
                if (pivotLocation == null)
                {
                    // GetLocation has already logged the failure, so nothing is inserted.
                    return;
                }
                CubeDataSourceViewModel dataSource = ViewModel.CurrentDataSource;
                string connectionString = DatabaseUtility.GetCubeConnectionString(dataSource.Info.Server, dataSource.Info.Database, 
                    dataSource.Info.IncludeCredentialsInConnectionString, dataSource.Info.Domain, dataSource.Info.UserId, dataSource.Info.Password);
                OlapConnectionInfo connection = new OlapConnectionInfo(dataSource.Info.Name, connectionString)
                { Description = dataSource.Info.Name, CubeName = dataSource.CurrentCube.Name };
                // The ODC writer depends on the Office major version, and its file path is derived
                // from the connection name.
                OfficeDataConnectionWriter writer = new OfficeDataConnectionWriter(ExcelApplication.OfficeMajorVersion);
                string odcFilePath = writer.GetOdcFilePath(connection.Name);
                if (IncludeChart)
                {
                    // Only the chart call receives the new-worksheet flag.
                    ExcelContext.Instance.Report.InsertOlapPivotChart(pivotLocation, connection, odcFilePath, ViewModel.IsNewWorksheet);
                }
                else
                {
                    ExcelContext.Instance.Report.InsertOlapPivotTable(pivotLocation, connection, odcFilePath);
                }
                ExcelContext.Instance.SetPivotTableMaxDrillthroughLimit();
                using(JetExcelShared.Interfaces.IJetWorksheet worksheet = pivotLocation.Parent)
                {
                    // The sheet is activated before the range, so the range activation happens on
                    // the visible sheet.
                    worksheet.Activate();
                }
                pivotLocation.Activate();
            }
        }

        private JetExcelShared.Interfaces.IJetRange GetLocation()
        {
            try
            {
                // A null Location falls back to the active cell.
                JetExcelShared.Interfaces.IJetRange location = ViewModel.Location == null ? ExcelContext.Instance.Application.ActiveCell : ExcelContext.Instance.Application.GetRange(ViewModel.Location);

                if (ViewModel.IsNewWorksheet)
                {
                    using(JetExcelShared.Interfaces.IJetWorksheetCollection worksheets = ExcelContext.Instance.Report.Worksheets)
                    {
                        using(JetExcelShared.Interfaces.IJetWorksheet worksheet = worksheets.Add())
                        {
                            // A new sheet replaces the typed location: the cell at (17, 2) for a
                            // chart, (2, 2) for a table.
                            location = worksheet.ReplicationCell(IncludeChart ? 17 : 2, 2);
                        }
                    }
                }
                else if (location == null && !string.IsNullOrEmpty(ViewModel.Location))
                {
                    // If the first lookup returned null for non-empty text, the lookup is tried
                    // once more.
                    location = ExcelContext.Instance.Application.GetRange(ViewModel.Location);
                }
                return location;
            }
            catch (Exception ex)
            {
                // Any error while resolving the location is logged, and null is returned.
                JetLogger.Instance.Log(ex);
            }
            return null;
        }

        private bool TryValidateLocation(out string location)
        {
            if (string.IsNullOrEmpty(ViewModel.Location))
            {
                using (JetExcelShared.Interfaces.IJetRange activeCell = ExcelContext.Instance.Application.ActiveCell)
                {
                    // An empty location always succeeds with the active cell's address.
                    location = activeCell.GetAddress();
                    return true;
                }
            }
            else if (ExcelReference.ParseString(ViewModel.Location, out string sheetName))
            {
                try
                {
                    using(JetExcelShared.Interfaces.IJetWorksheetCollection worksheets = ExcelContext.Instance.Report.ReportSheets)
                    {
                        using(JetExcelShared.Interfaces.IJetWorksheet worksheet = worksheets[sheetName])
                        {
                            using(JetExcelShared.Interfaces.IJetRange replicationRange = worksheet.GetReplicationRange(ViewModel.Location))
                            {
                                // For example, a report-sheet address that resolves to row 1,
                                // column 1 is refused, while one at B2 goes on to
                                // TryValidateReference.
                                if (replicationRange != null && replicationRange.Row == 1 && replicationRange.Column == 1)
                                {
                                    JetMessageBoxNoHeader.Show(string.Format(StringResources.InsertPivotTableLocationNotAllowedMessage, ViewModel.Location), this, JetDialogIcon.Stop);
                                    location = ViewModel.Location;
                                    return false;
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // A location that is not on a report sheet is checked by TryValidateReference.
                }
                // A location that passed the A1 check, or whose lookup threw, is decided by
                // whether its reference resolves.
                return TryValidateReference(sheetName, out location);
            }
            // Text that ExcelReference cannot parse is rejected; on every failure path the out
            // value is the raw typed text.
            JetMessageBoxNoHeader.Show(StringResources.InvalidLocationMessage, this, JetDialogIcon.Stop);
            location = ViewModel.Location;
            return false;
        }

        private bool TryValidateReference(string sheetName, out string location)
        {
            // The typed text is returned unchanged whether the reference resolves or not.
            location = ViewModel.Location;
            try
            {
                // Without a sheet name, the reference is resolved on the active worksheet;
                // otherwise on the named report sheet.
                if (string.IsNullOrEmpty(sheetName))
                {
                    using(JetExcelShared.Interfaces.IJetWorksheet activeWorksheet = ExcelContext.Instance.Application.ActiveWorksheet)
                    {
                        using (JetExcelShared.Interfaces.IJetRange range = activeWorksheet.GetReplicationRange(ViewModel.Location))
                        {
                        }
                    }
                }
                else
                {
                    using(JetExcelShared.Interfaces.IJetWorksheetCollection worksheets = ExcelContext.Instance.Report.ReportSheets)
                    {
                        using(JetExcelShared.Interfaces.IJetWorksheet worksheet = worksheets[sheetName])
                        {
                            using (JetExcelShared.Interfaces.IJetRange range = worksheet.GetReplicationRange(ViewModel.Location))
                            {
                            }
                        }
                    }
                }
                // Only the absence of an exception counts; the resolved range is disposed without
                // being used.
                return true;
            }
            catch
            {
                JetMessageBoxNoHeader.Show(StringResources.InvalidLocationMessage, this, JetDialogIcon.Stop);
                return false;
            }
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A failure to open the help page is ignored.
                Process.Start("https://go.vendor.example/pivottablehelp");
            }
            catch (Win32Exception) {}
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            using(JetExcelShared.Interfaces.IJetRange activeCell = ExcelContext.Instance.Application.ActiveCell)
            {
                // The suggested location is the active cell's absolute address.
                ViewModel.Location = activeCell.GetAddress(AddressMode.Absolute, true);
                using(JetExcelShared.Interfaces.IJetWorksheet worksheet = ExcelContext.Instance.Application.ActiveWorksheet)
                {
                    // A1 is replaced with B2, since a report-sheet location at A1 is refused on
                    // OK.
                    if (activeCell.Row == 1 && activeCell.Column == 1)
                    {
                        ViewModel.Location = worksheet.Cells[2, 2].GetAddress(AddressMode.Absolute, true);
                    }
                }
            }
            Stopwatch = new Stopwatch();
            // Timing starts once the window is loaded and feeds the telemetry logged by OK and
            // Cancel.
            Stopwatch.Start();
        }

        private void LocationLookupButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is hidden while the user picks a range in Excel, then shown modally
            // again.
            Hide();
            ((ViewModels.CreatePivotTableViewModel)DataContext).Location = ExcelContext.Instance.Application.SelectRange(StringResources.ChooseLocationMessage, Title);
            ShowDialog();
        }

        private void CubeListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Type type = VisualTreeHelper.GetParent((DependencyObject)e.OriginalSource)?.GetType();
            // Only double-clicks on a list row count, so clicks on the header or empty space do
            // nothing.
            if (type == typeof(GridViewRowPresenter) || type == typeof(ListViewItem)) 
            {
                SetLocationAndClose();
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            SetLocationAndClose();
            string windowName = IncludeChart ? "InsertPivotChart" : "InsertPivotTable";
            // Logged on every OK click, whether or not the location was accepted, with the
            // cancelled flag false.
            ExcelAddInTelemetryManager.Instance.Log(new WindowEvent(windowName, Stopwatch.Elapsed.TotalSeconds, false));
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
            string windowName = IncludeChart ? "InsertPivotChart" : "InsertPivotTable";
            // Logged with the cancelled flag true.
            ExcelAddInTelemetryManager.Instance.Log(new WindowEvent(windowName, Stopwatch.Elapsed.TotalSeconds, true));
        }
    }
}
