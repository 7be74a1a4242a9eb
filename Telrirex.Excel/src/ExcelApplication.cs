/*
 * Wraps one Excel Application object for the rest of the add-in: it opens and finds workbooks,
 * reads version and international settings, and turns application-level switches off and back on.
 * Each Disable method saves the current value on its own stack before changing it, and the
 * matching Restore pops that value back, so nested Disable/Restore pairs unwind in reverse order.
 * Excel's COM events come in through the internal On* methods, which wrap the raw objects in
 * JetWorkbook or JetRange and raise the public events. Handlers that may cancel get a
 * CancelableEventArgs, and its final Cancel value is written back to Excel's ref parameter.
 * Dispose releases the COM object once.
 */
using Telrirex.Functions;
using GartaDex;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Telrirex.Excel
{
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Wraps Excel's Application: workbooks, settings that are switched off and restored in pairs
    /// (each Disable pushes the current value, each Restore pops it), and the application events,
    /// which ExcelApplicationEvents forwards to the On* methods.
    /// </summary>
    internal partial class ExcelApplication : IDisposable
    {
        /// <summary>
        /// One stack per setting, so nesting works: two DisableAlerts calls while alerts are on
        /// store [true, false]. The first RestoreAlerts sets false and the second sets true again.
        /// </summary>
        private readonly Stack<bool> myAlerts = new Stack<bool>();
        private readonly Stack<bool> myEvents = new Stack<bool>();
        private readonly Stack<bool> myScreenUpdating = new Stack<bool>();
        private readonly Stack<bool> myInteractivity = new Stack<bool>();
        private readonly Stack<bool> myIteration = new Stack<bool>();
        /// <summary>
        /// Holds the full calculation mode, not a flag, so that semiautomatic or automatic comes
        /// back exactly as it was.
        /// </summary>
        private readonly Stack<Excel.XlCalculation> myCalculation = new Stack<Excel.XlCalculation>();
        private readonly Stack<Excel.XlMousePointer> myCursor = new Stack<Excel.XlMousePointer>();
        /// <summary>
        /// Filled on first use of FunctionLiterals and kept after that, so changes to Excel's
        /// international settings made later are not seen.
        /// </summary>
        private FunctionLiterals myFunctionLiterals;

        public event EventHandler<WorkbookEventArgs> WorkbookOpen;
        public event EventHandler<WorkbookEventArgs> WorkbookActivate;
        public event EventHandler<WorkbookClosingEventArgs> WorkbookClosing;
        public event EventHandler<CancelableEventArgs> WorkbookBeforeSave;
        public event EventHandler<CancelableEventArgs> WorkbookBeforePrint;
        public event EventHandler WorksheetActivate;
        public event EventHandler WorksheetCalculate;
        public event EventHandler<SheetSelectionChangedEventArgs> SheetSelectionChanged;
        public event EventHandler<SheetChangedEventArgs> SheetChanged;
        public event EventHandler<CancelableEventArgs> WorksheetBeforeDoubleClick;
        public event EventHandler<SlicersChangedEventArgs> SlicersChanged;

        /// <summary>
        /// Set to null by Dispose, and any member used after that fails on the null reference.
        /// </summary>
        internal Excel.Application Application { get; private set; }

        /// <summary>
        /// Starts a new Excel.
        /// </summary>
        public ExcelApplication()
            : this(new Excel.ApplicationClass())
        {
        }

        /// <summary>
        /// With isAddIn the calling thread is Excel's main thread.
        /// </summary>
        public ExcelApplication(Excel.Application application, bool isAddIn = false)
        {
            Application = application ?? throw new ArgumentNullException(nameof(application));

            // Only an add-in runs on Excel's own thread, so only then is the calling thread
            // recorded for ExcelThreadUtility to marshal other threads' calls to it.
            if (isAddIn)
            {
                ExcelThreadUtility.SetMainThread();
            }
        }

        #region Versions

        /// <summary>
        /// The major version of the installed Excel, from the version of its registered class
        /// ("Excel.Application.16" gives 16); 0 when none is registered.
        /// </summary>
        public static int OfficeMajorVersion
        {
            get
            {
                try
                {
                    using (var key = Registry.ClassesRoot.OpenSubKey(@"Excel.Application\CurVer"))
                    {
                        // With no CurVer key the default value is null and Convert.ToString gives
                        // an empty string. LastIndexOf then returns -1, Substring(0) is empty,
                        // TryParse fails and the result is 0.
                        string version = Convert.ToString(key?.GetValue(null));
                        return int.TryParse(version.Substring(version.LastIndexOf('.') + 1), out int major) ? major : 0;
                    }
                }
                catch (Exception e)
                {
                    // Any registry failure is logged and reported as 0 rather than thrown.
                    JetLogger.Instance.Log(e);
                    return 0;
                }
            }
        }

        /// <summary>
        /// "16.0" gives 16.
        /// </summary>
        public static int GetMajorVersion(Excel.Application application)
        {
            string version = application.Version;
            // The version string is parsed as a double in the invariant culture and truncated, so
            // "16.0" gives 16 on any locale.
            return (int)double.Parse(version, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A header as it stands in a structured reference: [ ] # and ' are escaped with '.
        /// </summary>
        public static string EscapeTableColumnHeader(string header)
        {
            var sb = new StringBuilder();
            // A null header is treated as empty and returns an empty string. For example, "Q[1]"
            // becomes "Q'[1']".
            foreach (char c in header ?? string.Empty)
            {
                if (c == '[' || c == ']' || c == '#' || c == '\'')
                {
                    sb.Append('\'');
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        public string Version => Application.Version;

        #endregion

        #region Application state

        /// <summary>
        /// Hwnd is the main Excel window as an int, widened here for use as a window owner or Win32
        /// handle.
        /// </summary>
        public IntPtr Handle => new IntPtr(Application.Hwnd);

        public bool Visible
        {
            get => Application.Visible;
            set => Application.Visible = value;
        }

        public string UserName => Application.UserName;

        /// <summary>
        /// Text on the status bar; empty gives the bar back to Excel.
        /// </summary>
        public string Status
        {
            set => Application.StatusBar = string.IsNullOrEmpty(value) ? (object)false : value;
        }

        public bool Interactive => Application.Interactive;

        public bool GetInteractive() => Application.Interactive;

        /// <summary>
        /// CutCopyMode is false when nothing is cut or copied, and a non-bool mode value while a
        /// cut or copy is pending; any non-bool result counts as true.
        /// </summary>
        public bool InCutCopyMode => !(Application.CutCopyMode is bool mode) || mode;

        /// <summary>
        /// Semiautomatic mode also counts as enabled; only manual mode gives false.
        /// </summary>
        public bool CalculationEnabled => Application.Calculation != Excel.XlCalculation.xlCalculationManual;

        public FunctionLiterals FunctionLiterals => myFunctionLiterals ?? (myFunctionLiterals = new FunctionLiterals
        {
            ColumnSeparatorLocal = Convert.ToString(Application.get_International(Excel.XlApplicationInternational.xlColumnSeparator)),
            RowSeparatorLocal = Convert.ToString(Application.get_International(Excel.XlApplicationInternational.xlRowSeparator)),
            ListSeparatorLocal = Convert.ToString(Application.get_International(Excel.XlApplicationInternational.xlListSeparator)),
            LeftBraceLocal = Convert.ToString(Application.get_International(Excel.XlApplicationInternational.xlLeftBrace)),
            RightBraceLocal = Convert.ToString(Application.get_International(Excel.XlApplicationInternational.xlRightBrace))
        });

        /// <summary>
        /// Once disabled, Esc and Ctrl+Break no longer interrupt running code. No method here
        /// switches the cancel key back on.
        /// </summary>
        public void DisableCancelKey() => Application.EnableCancelKey = Excel.XlEnableCancelKey.xlDisabled;

        /// <summary>
        /// Switches off Excel's menus and shortcut menus.
        /// </summary>
        public void DisableCommands()
        {
            // Every command bar is disabled, and no member of this class enables them again.
            foreach (Microsoft.Office.Core.CommandBar commandBar in Application.CommandBars)
            {
                commandBar.Enabled = false;
            }
        }

        public void DisableAlerts() => Push(myAlerts, Application.DisplayAlerts, () => Application.DisplayAlerts = false);

        public void RestoreAlerts() => Pop(myAlerts, value => Application.DisplayAlerts = value);

        public void DisableEvents() => Push(myEvents, Application.EnableEvents, () => Application.EnableEvents = false);

        public void RestoreEvents() => Pop(myEvents, value => Application.EnableEvents = value);

        public void DisableScreenUpdating() => Push(myScreenUpdating, Application.ScreenUpdating, () => Application.ScreenUpdating = false);

        /// <summary>
        /// Sets the value directly without touching the stack, so a later RestoreScreenUpdating
        /// still pops the value saved by the last DisableScreenUpdating.
        /// </summary>
        public void EnableScreenUpdating() => Application.ScreenUpdating = true;

        public void RestoreScreenUpdating() => Pop(myScreenUpdating, value => Application.ScreenUpdating = value);

        public void DisableInteractivity() => Push(myInteractivity, Application.Interactive, () => Application.Interactive = false);

        public void RestoreInteractivity() => Pop(myInteractivity, value => Application.Interactive = value);

        public void DisableIteration() => Push(myIteration, Application.Iteration, () => Application.Iteration = false);

        public void RestoreIteration() => Pop(myIteration, value => Application.Iteration = value);

        public void DisableCalculation() => Push(myCalculation, Application.Calculation, () => Application.Calculation = Excel.XlCalculation.xlCalculationManual);

        public void EnableCalculation() => Application.Calculation = Excel.XlCalculation.xlCalculationAutomatic;

        public void RestoreCalculation() => Pop(myCalculation, value => Application.Calculation = value);

        public void SetWaitCursor() => Push(myCursor, Application.Cursor, () => Application.Cursor = Excel.XlMousePointer.xlWait);

        public void RestoreCursor() => Pop(myCursor, value => Application.Cursor = value);

        public void EnableMultiThreadedCalculation() => Application.MultiThreadedCalculation.Enabled = true;

        public void DisableMultiThreadedCalculation() => Application.MultiThreadedCalculation.Enabled = false;

        private static void Push<T>(Stack<T> saved, T current, Action disable)
        {
            // The current value is saved before the change, so Restore can bring it back even if
            // disable throws.
            saved.Push(current);
            disable();
        }

        /// <summary>
        /// A Restore without a Disable before it changes nothing.
        /// </summary>
        private static void Pop<T>(Stack<T> saved, Action<T> restore)
        {
            if (saved.Count > 0)
            {
                restore(saved.Pop());
            }
        }

        public void Calculate() => Application.Calculate();

        public void Undo() => Application.Undo();

        public void Quit() => Application.Quit();

        #endregion

        #region Workbooks, sheets and ranges

        public int WorkbookCount => Application.Workbooks.Count;

        public JetWorkbook ActiveWorkbook => Application.ActiveWorkbook == null ? null : new JetWorkbook(Application.ActiveWorkbook);

        public JetWorksheet ActiveWorksheet => Application.ActiveSheet is Excel.Worksheet sheet ? new JetWorksheet(sheet) : null;

        public JetRange ActiveCell => Application.ActiveCell == null ? null : new JetRange(Application.ActiveCell);

        public JetRange Selection => Application.Selection is Excel.Range range ? new JetRange(range) : null;

        /// <summary>
        /// A range of the active sheet, or of the sheet the address names.
        /// </summary>
        public JetRange GetRange(string address) => new JetRange(Application.get_Range(address));

        /// <summary>
        /// Type.Missing leaves the template argument out, so Excel creates its default blank
        /// workbook.
        /// </summary>
        public JetWorkbook AddWorkbook(string template = null) => new JetWorkbook(Application.Workbooks.Add(template ?? (object)Type.Missing));

        /// <summary>
        /// An UpdateLinks value of 3 updates external and remote references when the file opens,
        /// and 0 updates neither.
        /// </summary>
        public JetWorkbook OpenWorkbook(string path, bool updateLinks = true) => new JetWorkbook(Application.Workbooks.Open(path, updateLinks ? 3 : 0));

        public JetWorkbook GetWorkbook(string name)
        {
            // Returns the first open workbook whose name IsEquivalentTo accepts; null when none
            // matches.
            var workbook = Application.Workbooks.Cast<Excel.Workbook>().FirstOrDefault(book => book.Name.IsEquivalentTo(name));
            return workbook == null ? null : new JetWorkbook(workbook);
        }

        /// <summary>
        /// The first open workbook that is not the active one, or null.
        /// </summary>
        public JetWorkbook GetNonActiveWorkbook()
        {
            var active = Application.ActiveWorkbook;
            var workbook = Application.Workbooks.Cast<Excel.Workbook>().FirstOrDefault(book => book != active);
            return workbook == null ? null : new JetWorkbook(workbook);
        }

        #endregion

        #region Events

        /// <summary>
        /// Each event wraps Excel's target range in a new JetRange before handlers see it.
        /// </summary>
        internal void OnSheetSelectionChange(object sheet, Excel.Range target) => SheetSelectionChanged?.Invoke(this, new SheetSelectionChangedEventArgs(new JetRange(target)));

        internal void OnSheetActivate(object sheet) => WorksheetActivate?.Invoke(this, EventArgs.Empty);

        internal void OnSheetCalculate(object sheet) => WorksheetCalculate?.Invoke(this, EventArgs.Empty);

        internal void OnSheetChange(object sheet, Excel.Range target) => SheetChanged?.Invoke(this, new SheetChangedEventArgs(new JetRange(target)));

        internal void OnWorkbookOpen(Excel._Workbook workbook) => WorkbookOpen?.Invoke(this, new WorkbookEventArgs(new JetWorkbook((Excel.Workbook)workbook)));

        internal void OnWorkbookActivate(Excel._Workbook workbook) => WorkbookActivate?.Invoke(this, new WorkbookEventArgs(new JetWorkbook((Excel.Workbook)workbook)));

        /// <summary>
        /// The incoming cancel value is only passed to handlers through the event args.
        /// </summary>
        internal void OnWorkbookBeforeClose(Excel._Workbook workbook, ref bool cancel) => WorkbookClosing?.Invoke(this, new WorkbookClosingEventArgs(new JetWorkbook((Excel.Workbook)workbook), cancel));

        /// <summary>
        /// The handlers' final Cancel value is assigned back to Excel's ref parameter, so any
        /// handler can stop the save.
        /// </summary>
        internal void OnWorkbookBeforeSave(Excel._Workbook workbook, bool saveUI, ref bool cancel) => cancel = Raise(WorkbookBeforeSave, cancel);

        internal void OnWorkbookBeforePrint(Excel._Workbook workbook, ref bool cancel) => cancel = Raise(WorkbookBeforePrint, cancel);

        internal void OnWorksheetBeforeDoubleClick(object sheet, Excel.Range target, ref bool cancel) => cancel = Raise(WorksheetBeforeDoubleClick, cancel);

        internal void OnSheetPivotTableUpdate(object sheet, Excel.PivotTable target)
        {
            // The active workbook, not the pivot table's sheet, supplies the slicer names. It is
            // disposed only after every handler has returned, and handlers get null names when no
            // workbook is active.
            using (var workbook = ActiveWorkbook)
            {
                SlicersChanged?.Invoke(this, new SlicersChangedEventArgs(workbook?.GetSlicerNames(target.Name), target));
            }
        }

        /// <summary>
        /// Handlers may set Cancel; the last value goes back to Excel.
        /// </summary>
        private bool Raise(EventHandler<CancelableEventArgs> handler, bool cancel)
        {
            // Starts from the cancel value Excel passed in, so a handler that does nothing keeps
            // Excel's choice.
            var args = new CancelableEventArgs(cancel);
            handler?.Invoke(this, args);
            return args.Cancel;
        }

        #endregion

        public void Dispose()
        {
            if (Application != null)
            {
                // A failure to release the COM object is logged rather than thrown, so Dispose
                // itself does not fail.
                try
                {
                    Marshal.ReleaseComObject(Application);
                }
                catch (Exception e)
                {
                    JetLogger.Instance.Log(e);
                }

                // Clearing the reference makes a second Dispose call do nothing.
                Application = null;
            }
        }
    }
}
