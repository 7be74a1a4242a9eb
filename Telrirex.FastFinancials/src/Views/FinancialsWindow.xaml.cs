/*
 * Shows accounts in a grid and keeps each account's selection in AccountViewModel.IsSelected,
 * copying it onto row and cell containers. Dragging selected rows hands a snippet to a callback,
 * drags its drop string and shows a copy grid as an adorner under the pointer. A low-level mouse
 * hook removes that adorner while the pointer is outside the window and restores it on return.
 * Field columns are restored from saved flags on load; closing cancels any pending account load,
 * logs open time and saves the flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;

using TalbeTia.UI.Adorners;
using TalbeTia.UI.Extensions;
using TalbeTia.UI.Windows;
using Telrirex.FastFinancials.ViewModels;
using Telrirex.Framework;
using GartaDex;
using Telrirex.Snippets;
using Telrirex.Telemetry.Models;

using Application = System.Windows.Application;
using DataGrid = System.Windows.Controls.DataGrid;
using DataGridCell = System.Windows.Controls.DataGridCell;
using DataGridRow = System.Windows.Controls.DataGridRow;

using TalbeTia;

namespace Telrirex.FastFinancials.Views
{
    [global::System.Reflection.Obfuscation(Exclude = true)]
    internal partial class FinancialsWindow : JetWindow
    {
        #region Properties
        /// <summary>
        /// Setting key under which the selected account fields are stored as an integer of combined
        /// AccountFieldType flags.
        /// </summary>
        private const string SelectedAccountsSettingKey = "FinancialsWindow_SelectedAccounts";
        
        /// <summary>
        /// Pointer position relative to AccountsGrid at mouse-down; mouse-move measures drag
        /// distance from it.
        /// </summary>
        private Point DragStartPoint { get; set; }

        /// <summary>
        /// True only while BeginDragDrop runs, so mouse-move cannot start a second drag during the
        /// blocking DoDragDrop call.
        /// </summary>
        private bool MouseDragging { get; set; }

        private FinancialsViewModel ViewModel => (FinancialsViewModel)DataContext;

        /// <summary>
        /// Callback that receives each dragged snippet before the drag starts.
        /// </summary>
        private Action<Snippet> SetDraggedSnippet { get; }

        private DragAdorner DragAdorner { get; set; }
        #endregion Properties

        #region Initialization
        /// <summary>
        /// The stopwatch starts before InitializeComponent, so the time logged on closing covers
        /// the whole window lifetime.
        /// </summary>
        public FinancialsWindow(FinancialsViewModel viewModel, Action<Snippet> setDraggedSnippet)
        {
            this.StartTime = DateTime.Now;
            this.Stopwatch = new Stopwatch();
            this.Stopwatch.Start();

            this.InitializeComponent();

            this.DataContext = viewModel;
            this.SetDraggedSnippet = setDraggedSnippet;

            // The hook delegate is kept in a property so it stays reachable, and is not collected,
            // while native code holds the hook pointer.
            this.MouseDelegate = this.Mouse_HookCallback;
            this.ViewModel.PropertyChanged += this.ViewModel_PropertyChanged;

            var helper = new WindowInteropHelper(this);
            // Making the Excel window the owner keeps this window tied to it, above it and
            // minimized with it.
            helper.Owner = ExcelContext.Instance.Handle;
        }
        #endregion Initialization

        #region Public Methods
        /// <summary>
        /// Clearing IsSelected also updates realized rows through Account_PropertyChanged once
        /// those handlers are attached.
        /// </summary>
        public void DeselectAllAccounts()
        {
            foreach (var account in this.ViewModel.Accounts)
            {
                account.IsSelected = false;
            }
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Order matters: the flag is set, the snippet is created and handed to the callback, the
        /// adorner and hook are set up, and then DoDragDrop blocks until drop or cancel. A COM
        /// failure during the drag is logged and not rethrown. The finally block always clears the
        /// flag, removes the adorner and releases the hook.
        /// </summary>
        private void BeginDragDrop()
        {
            this.MouseDragging = true;

            Snippet snippet = this.ViewModel.CreateSnippet();

            this.SetDraggedSnippet(snippet);
            string dragDropString = snippet.GetDropString();

            this.AddDragAdorner((DataGrid)Resources["DraggedRowsGrid"]);
            this.HookMouse();

            try
            {
                DragDrop.DoDragDrop(this.AccountsGrid, dragDropString, DragDropEffects.Move);
            }
            catch (COMException exception)
            {
                JetLogger.Instance.Log(exception);
            }
            finally
            {
                this.MouseDragging = false;
                AdornerLayer.GetAdornerLayer(this.MainGrid)?.Remove(this.DragAdorner);
                this.DragAdorner = null;

                // MouseHookId stays zero when hooking failed, so only a real hook is released and
                // the id is reset for the next drag.
                if (this.MouseHookId != IntPtr.Zero)
                {
                    WinApi.UnhookWindowsHookEx(this.MouseHookId);
                    this.MouseHookId = IntPtr.Zero;
                }

                // Checked after the unhook so a failing UnhookWindowsHookEx surfaces as a logged
                // Win32 error.
                JetLogger.Instance.SafeCallAndLog(WinApi.ThrowLastWin32Error);
            }
        }

        private void HookMouse()
        {
            JetLogger.Instance.SafeCallAndLog(
                () =>
                {
                    // The callback starts by assuming the pointer is over the window, which
                    // matches the adorner just added.
                    this.DraggedOff = false;

                    using (Process process = Process.GetCurrentProcess())
                    using (ProcessModule module = process.MainModule)
                    {
                        // WH_MOUSE_LL with thread id 0 receives mouse input for the whole desktop,
                        // not only this window.
                        this.MouseHookId = WinApi.SetWindowsHookEx(WinApi.WH_MOUSE_LL, this.MouseDelegate,
                            WinApi.GetModuleHandle(module.ModuleName), 0);
                        WinApi.ThrowLastWin32Error();
                    }
                });
        }

        /// <summary>
        /// Rebuilds the shared resource grid each drag. The Number column always comes first, then
        /// one column per selected field in SelectedAccountFields order, and fields matching none
        /// of the five columns are skipped. Column widths are copied from the visible grid so the
        /// dragged image lines up with it.
        /// </summary>
        private void AddDragAdorner(DataGrid adornerGrid)
        {
            if (adornerGrid == null)
            {
                throw new ArgumentNullException(nameof(adornerGrid));
            }

            adornerGrid.DataContext = this.ViewModel;
            adornerGrid.HeadersVisibility = this.ViewModel.IncludeColumnHeaders
                ? DataGridHeadersVisibility.Column
                : DataGridHeadersVisibility.None;
            adornerGrid.Columns.Clear();

            adornerGrid.Columns.Add((DataGridColumn)FindResource("NumberColumn"));
            foreach (var field in this.ViewModel.SelectedAccountFields)
            {
                if (field == this.ViewModel.NameColumn)
                {
                    adornerGrid.Columns.Add((DataGridColumn)FindResource("NameColumn"));
                }
                else if (field == this.ViewModel.AmountColumn)
                {
                    adornerGrid.Columns.Add((DataGridColumn)FindResource("AmountColumn"));
                }
                else if (field == this.ViewModel.BudgetColumn)
                {
                    adornerGrid.Columns.Add((DataGridColumn)FindResource("BudgetColumn"));
                }
                else if (field == this.ViewModel.VarianceColumn)
                {
                    adornerGrid.Columns.Add((DataGridColumn)FindResource("VarianceColumn"));
                }
                else if (field == this.ViewModel.VariancePercentColumn)
                {
                    adornerGrid.Columns.Add((DataGridColumn)FindResource("VariancePercentColumn"));
                }
            }

            for (int i = 0; i < adornerGrid.Columns.Count; i++)
            {
                string adornerHeader = adornerGrid.Columns[i].Header as string;


                // Every AccountsGrid column whose header matches is applied, so if several match
                // the last one wins. For example, an "Amount" column 120 wide gives the adorner's
                // Amount column width 120.
                for (int j = 0; j < this.AccountsGrid.Columns.Count; j++)
                {
                    string gridHeader = this.AccountsGrid.Columns[j].Header as string;

                    if (adornerHeader.IsEquivalentTo(gridHeader))
                    {
                        adornerGrid.Columns[i].Width = this.AccountsGrid.Columns[j].ActualWidth;
                    }
                }


            }

            this.DragAdorner =
                new DragAdorner(this.MainGrid, adornerGrid, false, 0.85, null, false,
                    3);
            AdornerLayer.GetAdornerLayer(this.MainGrid)?.Add(this.DragAdorner);
        }

        /// <summary>
        /// The point is in window coordinates, with the right and bottom edges exclusive: at Width
        /// 400, X 399 is inside and X 400 is outside.
        /// </summary>
        private bool IsPointOverWindow(Point point)
        {
            return point.X >= 0 && point.Y >= 0 && point.X < this.Width && point.Y < this.Height;
        }
        #endregion Private Methods

        #region Event Handlers
        /// <summary>
        /// Column selections are applied before PopulateAccounts so the first load already uses
        /// them. Flags for Name and Amount, for example, select just those two columns.
        /// </summary>
        private async void FinancialsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Load selected fields.
            this.TryGetSettingValue(SelectedAccountsSettingKey, out int flags);
            AccountFieldType selectedFields = (AccountFieldType)flags;

            // Preapply selections before loading.
            this.ViewModel.NameColumn.IsSelected = selectedFields.HasFlag(AccountFieldType.Name);
            this.ViewModel.AmountColumn.IsSelected = selectedFields.HasFlag(AccountFieldType.Amount);
            this.ViewModel.BudgetColumn.IsSelected = selectedFields.HasFlag(AccountFieldType.Budget);
            this.ViewModel.VarianceColumn.IsSelected = selectedFields.HasFlag(AccountFieldType.VarianceAmount);
            this.ViewModel.VariancePercentColumn.IsSelected = selectedFields.HasFlag(AccountFieldType.VariancePercent);


            this.CancellationTokenSource = new CancellationTokenSource();
            await this.ViewModel.PopulateAccounts(this.CancellationTokenSource.Token);
            // Closing may already have cancelled, disposed and cleared the source, so the lock and
            // null check stop a second dispose. The continuation runs on the UI thread after the
            // await.
            lock (this.TokenLock)
            {
                if (this.CancellationTokenSource != null)
                {
                    this.CancellationTokenSource.Dispose();
                    this.CancellationTokenSource = null;
                }
            }

            this.ViewModel.SetComboBoxCaption();
        }

        /// <summary>
        /// Runs before the window closes. It cancels a load still in progress under the same lock
        /// as the Loaded handler, logs the elapsed seconds and saves the field selection.
        /// </summary>
        private void FinancialsWindow_Closing(object sender, CancelEventArgs e)
        {
            lock (this.TokenLock)
            {
                if (this.CancellationTokenSource != null)
                {
                    this.CancellationTokenSource.Cancel();
                    this.CancellationTokenSource.Dispose();
                    this.CancellationTokenSource = null;
                }
            }

            this.Stopwatch.Stop();
            ExcelAddInTelemetryManager.Instance.Log(
                new WindowEvent(nameof(FastFinancials), this.Stopwatch.Elapsed.TotalSeconds, false), false);

            // Save selected fields.
            int selectedFieldFlags = 0;
            // OR-combines the Type of each selected field: selecting Name and Budget stores Name |
            // Budget, which the Loaded handler splits back with HasFlag.
            this.ViewModel.AccountFields.Where(item => item.IsSelected).ForEach(item => selectedFieldFlags |= (int)item.Type);
            this.SaveSettingValue(SelectedAccountsSettingKey, selectedFieldFlags, true);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #region DataGrid Events
        /// <summary>
        /// Happens before <see cref="DataGridCell_PreviewMouseLeftButtonUp"/>,
        /// and will be triggered even when the non-interactive area in the cells is clicked.
        /// </summary>
        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is DataGridCell cell)
            {
                // Marking the event handled stops the DataGrid from applying its own click
                // selection, so selection changes only through the mouse-up toggle below.
                e.Handled = true;
                this.DragStartPoint = e.GetPosition(this.AccountsGrid);
            }
        }

        private void DataGridCell_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts only with the left button held, no drag running, and movement from
            // DragStartPoint beyond the system minimum on either axis. If that minimum is 4,
            // moving from (10,10) to (15,10) starts one.
            if ((e.LeftButton == MouseButtonState.Pressed) && !this.MouseDragging &&
                ((Math.Abs(e.GetPosition(this.AccountsGrid).X - this.DragStartPoint.X) >
                   SystemParameters.MinimumHorizontalDragDistance) ||
                  (Math.Abs(e.GetPosition(this.AccountsGrid).Y - this.DragStartPoint.Y) >
                   SystemParameters.MinimumVerticalDragDistance)))
            {
                if (sender is DataGridCell cell)
                {
                    // The cell under the pointer is marked selected and becomes the shift-click
                    // anchor before the drag begins.
                    AccountViewModel rowViewModel = (AccountViewModel)cell.DataContext;
                    rowViewModel.IsSelected = true;
                    this.LastSelectedAccount = rowViewModel;
                }

                this.BeginDragDrop();
            }
        }

        private void DataGridCell_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is DataGridCell cell)
            {
                AccountViewModel account = (AccountViewModel)cell.FindParent<DataGridRow>().DataContext;

                if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                {
                    // Apply the toggled state to the whole range between the last clicked row and this one.
                    bool select = !account.IsSelected;

                    int startIndex = this.LastSelectedAccount != null
                        ? this.ViewModel.Accounts.IndexOf(this.LastSelectedAccount)
                        : 0;

                    int clickedIndex = this.ViewModel.Accounts.IndexOf(account);

                    // Swapping the indices lets the range run upward or downward.
                    if (clickedIndex < startIndex)
                    {
                        int temp = startIndex;
                        startIndex = clickedIndex;
                        clickedIndex = temp;
                    }

                    for (int i = startIndex; i <= clickedIndex; i++)
                    {
                        this.ViewModel.Accounts[i].IsSelected = select;
                    }
                }
                else
                {
                    account.IsSelected = !account.IsSelected;
                }

                this.LastSelectedAccount = account;
                e.Handled = true;
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control &&
                e.Key == Key.A)
            {
                // Handle Select All and Select None.
                bool? select = null;
                foreach (var account in this.ViewModel.Accounts)
                {
                    if (select == null)
                    {
                        select = !account.IsSelected;
                    }

                    account.IsSelected = select.Value;
                }

                e.Handled = true;
            }
        }

        private void AccountsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Copies the grid's own selection changes into the view models, then lets the view
            // model react.
            foreach (var item in e.AddedItems)
            {
                ((AccountViewModel)item).IsSelected = true;
            }

            foreach (var item in e.RemovedItems)
            {
                ((AccountViewModel)item).IsSelected = false;
            }

            this.ViewModel.OnSelectionChanged();
        }

        private void DataGridRow_Loaded(object sender, RoutedEventArgs e)
        {
            // A row container can be created after its account's IsSelected was set, so the state
            // is copied to the row and its cells when the row loads.
            if (sender is DataGridRow gridRow && gridRow?.DataContext is AccountViewModel itemViewModel)
            {
                gridRow.IsSelected = itemViewModel.IsSelected;

                foreach (var cell in gridRow.FindVisualChildren<DataGridCell>())
                {
                    cell.IsSelected = itemViewModel.IsSelected;
                }
            }
        }
        #endregion DataGrid Events

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Handlers are attached only once AreAccountsLoaded turns true, because the Accounts
            // items exist only then.
            if (e.PropertyName == nameof(FinancialsViewModel.AreAccountsLoaded) &&
                this.ViewModel.AreAccountsLoaded)
            {
                foreach (AccountViewModel item in this.ViewModel.Accounts)
                {
                    item.PropertyChanged += this.Account_PropertyChanged;
                }
            }
        }

        private void Account_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            AccountViewModel viewModel = sender as AccountViewModel;
            if (e.PropertyName == nameof(AccountViewModel.IsSelected))
            {
                // Only realized rows are searched. An account without a row is skipped here and
                // gets its state in DataGridRow_Loaded when its row appears.
                var grid = this.AccountsGrid.FindVisualChildren<DataGridRow>()
                    .FirstOrDefault(r => r.DataContext == sender);

                if (grid != null)
                {
                    grid.IsSelected = viewModel.IsSelected;
                    foreach (var cell in grid.FindVisualChildren<DataGridCell>())
                    {
                        cell.IsSelected = viewModel.IsSelected;
                    }
                }
            }
        }

        private void MainGrid_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Move the drag adorner to the current mouse position
            if (this.DragAdorner != null)
            {
                // PreviewDragOver fires while the drag is over the window, keeping the adorner's
                // offset at the pointer within MainGrid.
                this.DragAdorner.LeftOffset = e.GetPosition(this.MainGrid).X;
                this.DragAdorner.TopOffset = e.GetPosition(this.MainGrid).Y;
            }
        }

        /// <summary>
        /// Runs for every desktop mouse event while the hook is installed. It converts the screen
        /// point to window coordinates and adds or removes the adorner only when the pointer
        /// crosses the window edge. DraggedOff records the current side, so the adorner is never
        /// added or removed twice. The event is always passed on through CallNextHookEx.
        /// </summary>
        private IntPtr Mouse_HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            IntPtr result = default;

            JetLogger.Instance.SafeCallAndLog(
                () =>
                {
                    if (nCode >= 0 && this.DragAdorner != null)
                    {
                        WinApi.MSLLHOOKSTRUCT hookStruct =
                            (WinApi.MSLLHOOKSTRUCT)Marshal.PtrToStructure(lParam,
                                typeof(WinApi.MSLLHOOKSTRUCT));

                        Point p = new Point(hookStruct.pt.x, hookStruct.pt.y);
                        Point w = this.PointFromScreen(p);

                        if (!this.DraggedOff && !this.IsPointOverWindow(w))
                        {
                            AdornerLayer.GetAdornerLayer(this.MainGrid)?.Remove(this.DragAdorner);
                            this.DraggedOff = true;
                        }
                        else if (this.DraggedOff && this.IsPointOverWindow(w))
                        {
                            AdornerLayer.GetAdornerLayer(this.MainGrid)?.Add(this.DragAdorner);
                            this.DraggedOff = false;
                        }
                    }

                    result = WinApi.CallNextHookEx(this.MouseHookId, nCode, wParam, lParam);
                    WinApi.ThrowLastWin32Error();
                });

            return result;
        }
        #endregion Event Handlers

        #region Fields
        private DateTime StartTime { get; set; }

        private Stopwatch Stopwatch { get; set; }

        /// <summary>
        /// Anchor for shift-click ranges. It is set by each mouse-up toggle and by the start of a
        /// drag.
        /// </summary>
        private AccountViewModel LastSelectedAccount { get; set; }

        private WinApi.LowLevelMouseProc MouseDelegate { get; set; }

        /// <summary>
        /// Handle from SetWindowsHookEx, zero when no hook is installed.
        /// </summary>
        private IntPtr MouseHookId { get; set; }

        /// <summary>
        /// True while the pointer is outside the window during a drag and the adorner has been
        /// removed.
        /// </summary>
        private bool DraggedOff { get; set; }

        /// <summary>
        /// Non-null only while PopulateAccounts is pending. Both Loaded and Closing read and clear
        /// it under TokenLock.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource { get; set; }

        private object TokenLock { get; } = new object();
        #endregion Fields
    }
}
