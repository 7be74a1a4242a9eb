/*
 * Code-behind for the report options dialog hosted in Excel. OptionsGrid edits a list of
 * ReportOptionViewModel items, and how keys, focus and OK behave depends on the view model's Mode
 * (Run, Select or another). A lookup runs by writing the option's formula into a worksheet range
 * and then reading FunctionCache.LastFunction, which opens FilterLookupWindow. The lookup formula
 * itself is edited in a modeless JfxWindow while the dialog's view model is disabled. From
 * construction until a close that goes through, Excel worksheet double-clicks are cancelled. The
 * time between Show/ShowDialog and the close is logged as telemetry.
 */
namespace Telrirex.Jfx.Views
{
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using TalbeTia;
    using TalbeTia.UI.Extensions;
    using TalbeTia.UI.ViewModels;
    using TalbeTia.UI.Views;
    using TalbeTia.UI.Windows;
    using Telrirex.Framework;
    using Telrirex.Jfx.ViewModels;
    using GartaDex;
    using GartaDex.Resources;
    using Telrirex.Telemetry.Models;

    /// <summary>
    /// Interaction logic for ReportOptionsWindow.xaml
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal partial class ReportOptionsWindow : TelrirexWindow
    {
        /// <summary>
        /// Position of the lookup column in OptionsGrid.Columns; UpdateGridColumnDisplay hides it
        /// in run mode.
        /// </summary>
        private const int LookupColumnIndex = 4;

        /// <summary>
        /// Casts DataContext directly, so every handler below requires DataContext to be a
        /// ReportOptionsWindowViewModel before it runs.
        /// </summary>
        private ReportOptionsWindowViewModel ViewModel
        {
            get { return (ReportOptionsWindowViewModel)this.DataContext; }
        }

        /// <summary>
        /// Created and started only in the Show and ShowDialog below. ReportOptionsWindow_Closing
        /// stops it and reads its elapsed time.
        /// </summary>
        private Stopwatch Stopwatch { get; set; }

        /// <summary>
        /// The double-click handler is attached before InitializeComponent. It is detached only in
        /// ReportOptionsWindow_Closing, and only when the close is not cancelled.
        /// </summary>
        public ReportOptionsWindow()
        {
            ExcelContext.Instance.Application.WorksheetBeforeDoubleClick += this.Application_WorksheetBeforeDoubleClick;
            this.InitializeComponent();

            // Set owner (gives modal lifetime control, ensures taskbar button isn't shown, gives owner ability to block interaction with dialog, etc...)
            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(this);
            // WindowInteropHelper lets a native Excel window handle act as owner, since the Owner
            // property of a WPF Window only accepts another WPF Window.
            helper.Owner = ExcelContext.Instance.Handle;
        }

        /// <summary>
        /// Hides the base method with new, so the column update and timing run only when the call
        /// is made through a ReportOptionsWindow reference.
        /// </summary>
        public new bool? ShowDialog()
        {
            //We need to calculate all the columns before showing them for the first time because all columns are * rather than Auto
            this.UpdateGridColumnDisplay();
            this.Stopwatch = new Stopwatch();
            this.Stopwatch.Start();
            return base.ShowDialog();
        }

        new public void Show()
        {
            this.Stopwatch = new Stopwatch();
            this.Stopwatch.Start();
            base.Show();
        }

        /// <summary>
        /// The column is only ever hidden here, never shown again. In run mode it is hidden for
        /// Express or simulated Express products, or when every option has an empty lookup formula.
        /// </summary>
        private void UpdateGridColumnDisplay()
        {
            if (this.ViewModel.IsRunMode)
            {
                if (ProductManager.Instance.IsExpress || ProductManager.Instance.IsSimulatedExpress
                    || (this.ViewModel.ReportOptions.All(option => string.IsNullOrEmpty(option.LookupFormula))))
                {
                    this.OptionsGrid.Columns[LookupColumnIndex].Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// The last constructor argument is true when the query has no sort fields, or when the
        /// first sort field's name equals the first field. The lookup result replaces the option's
        /// Value only when the modal window returns true.
        /// </summary>
        private void OpenLookupWindow(ReportOptionViewModel optionModel, Functions.JetFunction function)
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("ReportOptionsWindow_Lookup", false), false);
            var lookupViewModel = new FilterLookupViewModel(
                optionModel.Value,
                (object[,])function.LookupValues,
                function.LookupHeaders,
                function.QueryInfo.SortFields.Count == 0 || function.QueryInfo.SortFields.FirstOrDefault()?.Name == function.QueryInfo.Fields.FirstOrDefault());
            var window = new FilterLookupWindow(lookupViewModel)
            {
                Owner = this, Title = StringResources.ReportOptionsCaption + " - " + StringResources.LookupFilterCaption
            };
            if (window.ShowDialog().Value)
            {
                optionModel.Value = lookupViewModel.Value;
                this.OkButton.Focus();
                this.OptionsGrid.Focus();
            }
        }

        /// <summary>
        /// Runs a lookup by assigning the formula to a worksheet range and then reading
        /// FunctionCache.LastFunction. ClearLast must come before the assignment, or a function
        /// cached earlier could be taken as this formula's result. Nothing happens when the range
        /// is null or the formula is empty.
        /// </summary>
        private void ShowLookup(ReportOptionViewModel optionModel)
        {
            var range = optionModel.LookupFormulaRange;
            if (range != null && !string.IsNullOrEmpty(optionModel.LookupFormula))
            {
                ExcelContext.Instance.IsLookupFilter = true;
                Framework.FunctionCache.ClearLast();
                using (new WpfWaitCursor())
                {
                    range.Formula = optionModel.LookupFormula;
                }

                var lastFunction = Framework.FunctionCache.LastFunction;
                // A formula that evaluates to anything other than a Telrirex function only
                // produces a warning that quotes the formula's local text.
                if (lastFunction == null || lastFunction.FunctionType != Functions.FunctionTypes.Lookup)
                {
                    TelrirexMessageBoxNoHeader.Show(string.Format(StringResources.InvalidLookupFormulaMessage, range.FormulaLocalString), this, TelrirexDialogIcon.Warning);
                }
                else
                {
                    this.OpenLookupWindow(optionModel, Framework.FunctionCache.LastFunction);
                }
            }
        }

        /// <summary>
        /// Walks the grid's tab-stop cells in visual-tree order and remembers the one before the
        /// current cell. If the current cell is first, focus goes to the OK button. If the current
        /// cell is not found, focus does not change.
        /// </summary>
        private void FocusPreviousRow(DataGridCell currentCell)
        {
            DataGridCell priorCell = null;
            foreach (var cell in this.OptionsGrid.FindVisualChildren<DataGridCell>().Where(c => c.IsTabStop))
            {
                if (currentCell == cell)
                {
                    if (priorCell == null)
                    {
                        this.OkButton.Focus();
                    }
                    else
                    {
                        priorCell.Focus();
                    }
                    break;
                }

                priorCell = cell;
            }
        }

        /// <summary>
        /// isNextCell becomes true on the current cell, and the next tab-stop cell then takes
        /// focus. If the current cell is the last one, the flag stays true after the loop and the
        /// OK button gets focus. If the current cell is never found, nothing is focused.
        /// </summary>
        private void FocusNextRow(DataGridCell currentCell)
        {
            var isNextCell = false;
            foreach (var cell in this.OptionsGrid.FindVisualChildren<DataGridCell>().Where(c => c.IsTabStop))
            {
                if (isNextCell)
                {
                    cell.Focus();
                    isNextCell = false;
                    break;
                }

                isNextCell = currentCell == cell;
            }

            if (isNextCell)
            {
                this.OkButton.Focus();
            }
        }

        /// <summary>
        /// Raising ClickEvent on the button runs OkButton_Click, just as a real press would.
        /// </summary>
        private void ClickOk()
        {
            this.OkButton.Focus();
            this.OkButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, this.OkButton));
        }

        /// <summary>
        /// Cancels every worksheet double-click in Excel for as long as this handler stays
        /// attached.
        /// </summary>
        private void Application_WorksheetBeforeDoubleClick(object sender, Telrirex.Excel.CancelableEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// The confirmation text depends on whether the option is new. The option is removed from
        /// ReportOptions only when the answer is Yes.
        /// </summary>
        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            var cell = sender as DataGridCell;
            var optionModel = cell.DataContext as ReportOptionViewModel;
            if (optionModel != null)
            {
                var dialogResult = TelrirexMessageBoxNoHeader.Show(
                    optionModel.IsNew ? StringResources.DeleteNewReportOptionConfirmationMessage : StringResources.DeleteExistingReportOptionConfirmationMessage,
                    this,
                    TelrirexDialogIcon.Question, buttons: (TelrirexDialogButtons.No | TelrirexDialogButtons.Yes | TelrirexDialogButtons.LeftAligned));
                if (dialogResult == TelrirexDialogResult.Yes)
                {
                    this.ViewModel.ReportOptions.Remove(optionModel);
                }
            }
        }

        private void LookupFilterButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var optionModel = button.DataContext as ReportOptionViewModel;
            if (optionModel != null)
            {
                this.ShowLookup(optionModel);
            }
        }

        /// <summary>
        /// In non-Select modes, setting DialogResult to true closes the modal dialog. In Select
        /// mode the window is closed with Close instead, and DialogResult is left unset.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel.Mode != ReportOptionMode.Select)
            {
                this.DialogResult = true;
            }
            else
            {
                this.Close();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// In Select mode a close never counts as cancelled. In other modes it counts as cancelled
        /// unless DialogResult is true. In run mode HandleClosingRunMode receives whether the
        /// dialog was accepted; if it returns false, the window stays open. Example: Run mode after
        /// OK gives DialogResult true, so wasCancelled is false and HandleClosingRunMode(true) is
        /// called. Cleanup, stopping the stopwatch and telemetry run only when the close goes
        /// ahead.
        /// </summary>
        private void ReportOptionsWindow_Closing(object sender, CancelEventArgs e)
        {
            var wasCancelled = this.ViewModel.Mode != ReportOptionMode.Select && (this.DialogResult == null || this.DialogResult == false);
            if (this.ViewModel.IsRunMode && !this.ViewModel.HandleClosingRunMode(!wasCancelled))
            {
                e.Cancel = true;
                wasCancelled = true;
            }

            if (!e.Cancel)
            {
                ExcelContext.Instance.Application.WorksheetBeforeDoubleClick -= this.Application_WorksheetBeforeDoubleClick;
                this.ViewModel.HandleClosing();

                this.Stopwatch.Stop();

                ExcelAddInTelemetryManager.Instance.Log(new WindowEvent("ReportOptions", this.Stopwatch.Elapsed.TotalSeconds, wasCancelled), false);
            }
        }

        /// <summary>
        /// By default the editor is restricted to the Lookup tag. When the formula starts with
        /// "=NL(" and has more characters after that, it is parsed. If the parsed first argument,
        /// with quotes removed, equals the Lookup tag, the existing arguments are passed instead.
        /// Example: =NL("Lookup",...) gives Args[0] of "Lookup" with quotes, which unquotes to
        /// Lookup, so the editor opens with that formula's arguments.
        /// </summary>
        private void JfxButton_Click(object sender, RoutedEventArgs e)
        {
            var dataContext = ((Button)sender).DataContext;
            var optionModel = dataContext as ReportOptionViewModel;
            if (optionModel != null)
            {
                var restrictArguments = new object[] { TagResources.Lookup };
                if (!string.IsNullOrEmpty(optionModel.LookupFormula) && optionModel.LookupFormula.Length > 4 &&
                            optionModel.LookupFormula.Substring(0, 4).IsEquivalentTo("=NL("))
                {
                    var function = Functions.FunctionParser.Parse(optionModel.LookupFormula);
                    if (function != null && function.Args != null && function.Args.Length > 0 &&
                        TelrirexTags.AreEqual(((object[])function.Args)[0].ToString().Unquote("\""), "Lookup")) //ignore tag for change mode case
                    {
                        restrictArguments = function.Args;
                    }
                }

                //We're passing new instances of the underlying data objects to prevent the edit window inside
                //configure tab from starting as refreshed, and prevent edits by clicking cancel.
                var viewModel = new NLViewModel(restrictArguments);
                viewModel.RestrictWhatArgumentToLookup();
                var jfxWindow = new JfxWindow(
                    0,
                    0,
                    true)
                {
                    Owner = this,
                    DataContext = new JfxViewModel(ExcelContext.Instance.Report.GetReportOptionsSheet(), viewModel)
                };
                jfxWindow.Closing += this.Jfx_Closing;
                // The lambda captures optionModel so that Jfx_Closed knows which option receives
                // the edited formula.
                jfxWindow.Closed += (closedSender, ev) =>
                {
                    var jfx = closedSender as JfxWindow;
                    this.Jfx_Closed(jfx, optionModel);
                };
                // The view model stays disabled while the modeless editor is open. Jfx_Closed
                // enables it again.
                this.ViewModel.Enabled = false;
                jfxWindow.Show();
            }
        }

        /// <summary>
        /// Only a saved formula that fails ValidateFormula keeps the editor open. Closing without
        /// saving is never blocked.
        /// </summary>
        private void Jfx_Closing(object sender, CancelEventArgs e)
        {
            var jfxWindow = sender as JfxWindow;
            // Prevent user from ending up with broken formulas
            if (jfxWindow.SavedOk && !this.ViewModel.ValidateFormula(jfxWindow.Formula, true))
            {
                TelrirexMessageBoxNoHeader.Show(StringResources.FormulaSyntaxErrorMessage, this, TelrirexDialogIcon.Warning);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Restoring interactivity and re-enabling happen before the null check, so they run even
        /// when the closed sender is not a JfxWindow. A saved formula is passed through
        /// ConvertFunction before it is stored on the option.
        /// </summary>
        private void Jfx_Closed(JfxWindow jfx, ReportOptionViewModel optionModel)
        {
            ExcelContext.Instance.Application.RestoreInteractivity();
            this.ViewModel.Enabled = true;

            if (jfx == null) return;

            if (jfx.SavedOk)
            {
                optionModel.LookupFormula = ExcelContext.Instance.Application.ConvertFunction(jfx.Formula);
            }
            WinApi.SetForegroundWindow(Framework.ExcelContext.Instance.Handle);
        }

        private void OptionsGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            //DataGrid's native CommitEdit() freaks out if validation fails and tabbing away triggers an exception attempting to switch focus and commit.
            //Also, you can't detect tab keys to prevent the exception, because the tab has already triggered exiting the cell by the time the key event fires.
            var grid = sender as DataGrid;
            grid.CommitEdit(DataGridEditingUnit.Row, exitEditingMode: false);
        }

        /// <summary>
        /// In Select mode, Delete is swallowed so rows cannot be removed from the keyboard, and
        /// Return acts as OK. In Run mode, F6 opens the lookup for the selected row.
        /// ContainerFromIndex returns null when no row container exists for SelectedIndex, and then
        /// nothing happens.
        /// </summary>
        private void OptionsGrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete && this.ViewModel.IsSelectMode)
            {
                e.Handled = true;
            }
            else if (e.Key == Key.Return && this.ViewModel.IsSelectMode)
            {
                e.Handled = true;
                ClickOk();
            }
            else if (e.Key == Key.F6 && this.ViewModel.IsRunMode)
            {
                var row = (DataGridRow)this.OptionsGrid.ItemContainerGenerator.ContainerFromIndex(this.OptionsGrid.SelectedIndex);
                if (row != null)
                {
                    var optionModel = row.DataContext as ReportOptionViewModel;
                    this.ShowLookup(optionModel);
                }
            }
        }

        /// <summary>
        /// Clears only the lookup formula, and only after a Yes answer; the option itself stays in
        /// the list.
        /// </summary>
        private void RemoveLookupFormulaButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var optionModel = button.DataContext as ReportOptionViewModel;
            if (optionModel != null)
            {
                var dialogResult = TelrirexMessageBoxNoHeader.Show(
                    StringResources.DeleteReportOptionLookupFunctionConfirmationMessage,
                    this,
                    TelrirexDialogIcon.Question,
                    null,
                    null,
                    StringResources.ReportOptionsWindowCaption,
                    TelrirexDialogButtons.No | TelrirexDialogButtons.Yes | TelrirexDialogButtons.LeftAligned);
                if (dialogResult == TelrirexDialogResult.Yes)
                {
                    optionModel.LookupFormula = null;
                }
            }
        }

        /// <summary>
        /// In Select mode a double-click on the grid acts as OK, except when the click's original
        /// source is the ScrollViewer itself.
        /// </summary>
        private void OptionsGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.ViewModel.Mode == ReportOptionMode.Select && !(e.OriginalSource is ScrollViewer))
            {
                this.OkButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, this.OkButton));
            }
        }

        /// <summary>
        /// Gives initial focus to the first tab-stop cell, if there is one.
        /// </summary>
        private void ReportOptionsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var cell = this.OptionsGrid.FindVisualChildren<DataGridCell>().FirstOrDefault(c => c.IsTabStop);
            cell?.Focus();
        }

        /// <summary>
        /// New rows added from the grid come from the view model's GetNewReportOption instead of a
        /// default-constructed item.
        /// </summary>
        private void OptionsGrid_AddingNewItem(object sender, AddingNewItemEventArgs e)
        {
            e.NewItem = this.ViewModel.GetNewReportOption();
        }

        /// <summary>
        /// This is a tunnelling handler on the window, so it sees keys before the grid's KeyDown.
        /// F1 opens help in any mode. Return triggers OK in Run mode, and neither key is marked
        /// handled here.
        /// </summary>
        private void ReportOptionsWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                TelrirexHelpManager.ShowHelp(TelrirexHelpTopics.ReportOptions);
            }

            if (e.Key == Key.Return && this.ViewModel.Mode == ReportOptionMode.Run)
            {
                this.ClickOk();
            }
        }

        /// <summary>
        /// In Run and Select modes, focusing a cell starts editing at once, so typing goes straight
        /// into the editor. Other modes keep the grid's usual edit gestures.
        /// </summary>
        private void OptionsGrid_CellGotFocus(object sender, RoutedEventArgs e)
        {
            if ((this.ViewModel.Mode == ReportOptionMode.Run || this.ViewModel.Mode == ReportOptionMode.Select)
                && e.OriginalSource is DataGridCell)
            {
                this.OptionsGrid.BeginEdit(e);
            }
        }

        /// <summary>
        /// In run mode, Up and Down inside a cell's TextBox move between tab-stop cells through
        /// FocusPreviousRow and FocusNextRow. Marking the key handled stops the TextBox from
        /// processing it.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (this.ViewModel.IsRunMode)
            {
                var textBox = sender as TextBox;
                if (textBox != null)
                {
                    if (e.Key == Key.Down)
                    {
                        this.FocusNextRow(textBox.FindParent<DataGridCell>());
                        e.Handled = true;
                    }
                    else if (e.Key == Key.Up)
                    {
                        this.FocusPreviousRow(textBox.FindParent<DataGridCell>());
                        e.Handled = true;
                    }
                }
            }
        }
    }
}
