// Stand-in for Excel's Application object (part of the Excel interop stand-in): an in-memory Excel
// holding workbooks, sheets, cells, names and settings in this process. There is no calculation
// engine: a formula's value is known only when the formula is a literal (="text", =12, =TRUE).
// Events go to sinks that register through IConnectionPointContainer, as with real Excel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Microsoft.Office.Interop.Excel
{
    public class ApplicationClass : Application, MultiThreadedCalculation, IConnectionPointContainer, IConnectionPoint
    {
        // Dispatch ids of the application events (AppEvents) the in-memory workbooks raise.
        internal const int SheetSelectionChangeId = 1558;
        internal const int SheetActivateId = 1561;
        internal const int SheetCalculateId = 1563;
        internal const int SheetChangeId = 1564;
        internal const int WorkbookOpenId = 1567;
        internal const int WorkbookActivateId = 1568;
        internal const int WorkbookBeforeCloseId = 1570;
        internal const int WorkbookBeforeSaveId = 1571;

        private readonly Dictionary<int, object> mySinks = new Dictionary<int, object>();
        private readonly WorkbooksClass myWorkbooks;
        private int myNextCookie = 1;

        public ApplicationClass()
        {
            myWorkbooks = new WorkbooksClass(this);
        }

        internal WorkbookClass ActiveBook { get; set; }

        internal RangeClass Clipboard { get; set; }

        public Application Application => this;
        public Workbooks Workbooks => myWorkbooks;
        public Workbook ActiveWorkbook => ActiveBook;
        public object ActiveSheet => ActiveBook?.ActiveSheet;
        public Range ActiveCell => (ActiveBook?.ActiveSheet as WorksheetClass)?.ActiveCellRange;
        public object Selection => (ActiveBook?.ActiveSheet as WorksheetClass)?.SelectionRange;
        /// <summary>
        /// Version, Build and Hwnd are fixed values here and can be set. In Excel they are
        /// read-only and report the running instance.
        /// </summary>
        public string Version { get; set; } = "16.0";
        public int Build { get; set; } = 17328;
        public int Hwnd { get; set; } = 65552;
        public string UserName { get; set; } = Environment.UserName;
        public bool Visible { get; set; }
        public bool ScreenUpdating { get; set; } = true;
        public bool DisplayAlerts { get; set; } = true;
        public bool EnableEvents { get; set; } = true;
        public bool Interactive { get; set; } = true;
        public bool Iteration { get; set; }
        public XlCalculation Calculation { get; set; } = XlCalculation.xlCalculationAutomatic;
        public XlMousePointer Cursor { get; set; } = XlMousePointer.xlDefault;
        public XlEnableCancelKey EnableCancelKey { get; set; } = XlEnableCancelKey.xlInterrupt;
        public bool AskToUpdateLinks { get; set; } = true;
        public bool TransitionNavigKeys { get; set; }
        public bool DisplayFormulaBar { get; set; } = true;
        /// <summary>
        /// Remembers the add-in files registered; no add-in code runs in this Excel.
        /// </summary>
        public List<string> RegisteredXlls { get; } = new List<string>();
        public bool RegisterXLL(string Filename)
        {
            if (!System.IO.File.Exists(Filename)) return false;
            RegisteredXlls.Add(Filename);
            return true;
        }
        public object StatusBar { get; set; } = false;
        public object CutCopyMode
        {
            // The getter gives a bool here, whereas Excel gives False, xlCopy or xlCut. Setting
            // any value clears the clipboard.
            get => Clipboard != null;
            set => Clipboard = null;
        }
        public MultiThreadedCalculation MultiThreadedCalculation => this;
        bool MultiThreadedCalculation.Enabled { get; set; } = true;
        /// <summary>
        /// The menu bar and the cells' shortcut menu, each enabled until switched off.
        /// </summary>
        public Microsoft.Office.Core.CommandBars CommandBars { get; } = new CommandBarsClass { new CommandBarClass(), new CommandBarClass() };
        public bool Quitted { get; private set; }

        /// <summary>
        /// These are fixed United States settings whatever the system locale, with null for any
        /// other index. Excel answers every index from its regional settings.
        /// </summary>
        public object get_International(object Index)
        {
            switch ((XlApplicationInternational)Convert.ToInt32(Index))
            {
                case XlApplicationInternational.xlListSeparator: return ",";
                case XlApplicationInternational.xlDecimalSeparator: return ".";
                case XlApplicationInternational.xlLeftBrace: return "{";
                case XlApplicationInternational.xlRightBrace: return "}";
                case XlApplicationInternational.xlColumnSeparator: return ",";
                case XlApplicationInternational.xlRowSeparator: return ";";
                case XlApplicationInternational.xlCountryCode: return 1;
                default: return null;
            }
        }

        public Range get_Range(object Cell1, object Cell2 = null)
        {
            var sheet = ActiveBook?.ActiveSheet as WorksheetClass ?? throw A1.Error();
            return sheet.get_Range(Cell1, Cell2);
        }

        /// <summary>
        /// Only three ranges can be joined here, while Excel's Union takes up to thirty.
        /// </summary>
        public Range Union(Range Arg1, Range Arg2, object Arg3 = null)
        {
            var first = (RangeClass)Arg1;
            var areas = new List<Area>(first.AreaList);
            foreach (RangeClass other in new[] { Arg2, Arg3 }.OfType<RangeClass>())
            {
                if (other.Sheet != first.Sheet)
                {
                    throw A1.Error();
                }
                areas.AddRange(other.AreaList);
            }
            return new RangeClass(first.Sheet, areas);
        }

        public object Evaluate(object Name)
        {
            var sheet = ActiveBook?.ActiveSheet as WorksheetClass;
            return sheet != null ? sheet.Evaluate(Name) : WorksheetClass.EvaluateConstant(Convert.ToString(Name, CultureInfo.InvariantCulture));
        }

        public void Calculate()
        {
            foreach (WorkbookClass book in myWorkbooks.List)
            {
                foreach (WorksheetClass sheet in book.SheetList)
                {
                    sheet.Calculate();
                }
            }
        }

        /// <summary>
        /// The body is empty, so nothing is undone. Excel undoes the last action taken in its user
        /// interface.
        /// </summary>
        public void Undo()
        {
        }

        /// <summary>
        /// No one is here to answer: the box is cancelled, which Excel reports as False.
        /// </summary>
        public object InputBox(string Prompt, object Title = null, object Default = null, object Left = null, object Top = null, object HelpFile = null, object HelpContextID = null, object Type = null) => false;

        public void Quit()
        {
            foreach (WorkbookClass book in myWorkbooks.List.ToList())
            {
                book.Close(false);
            }
            Quitted = true;
        }

        /// <summary>
        /// Calls the handler with the given dispatch id on every registered sink, as Excel does
        /// through IDispatch. Arguments passed by reference (Cancel) are copied back.
        /// </summary>
        internal bool Raise(int dispId, params object[] args)
        {
            if (!EnableEvents)
            {
                return false;
            }
            foreach (object sink in mySinks.Values.ToList())
            {
                MethodInfo method = sink.GetType().GetInterfaces().Concat(new[] { sink.GetType() })
                    .SelectMany(t => t.GetMethods())
                    .FirstOrDefault(m => m.GetCustomAttribute<DispIdAttribute>()?.Value == dispId);
                method?.Invoke(sink, args);
            }
            return args.Length > 0 && args[args.Length - 1] is bool cancel && cancel;
        }

        #region Connection points

        /// <summary>
        /// This throws NotSupportedException, whereas Excel returns an enumerator of its connection
        /// points. EnumConnections below does the same.
        /// </summary>
        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Any interface id gets this one connection point. Excel reports no connection for an
        /// interface it does not source.
        /// </summary>
        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            ppCP = this;
        }

        public void GetConnectionInterface(out Guid pIID)
        {
            pIID = new Guid("00024413-0000-0000-C000-000000000046");
        }

        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
        {
            ppCPC = this;
        }

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            pdwCookie = myNextCookie++;
            mySinks.Add(pdwCookie, pUnkSink);
        }

        public void Unadvise(int dwCookie)
        {
            mySinks.Remove(dwCookie);
        }

        public void EnumConnections(out IEnumConnections ppEnum)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    internal class WorkbooksClass : Workbooks
    {
        private readonly ApplicationClass myApplication;
        private int myNextBook = 1;

        public WorkbooksClass(ApplicationClass application)
        {
            myApplication = application;
        }

        public List<WorkbookClass> List { get; } = new List<WorkbookClass>();

        public int Count => List.Count;

        public Workbook this[object Index] => Index is string name
            ? List.FirstOrDefault(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw A1.Error()
            : Convert.ToInt32(Index) >= 1 && Convert.ToInt32(Index) <= List.Count ? List[Convert.ToInt32(Index) - 1] : throw A1.Error();

        /// <summary>
        /// Template is ignored, so each new workbook starts empty. Excel can base a new workbook on
        /// a template file or a sheet type.
        /// </summary>
        public Workbook Add(object Template = null)
        {
            var book = new WorkbookClass(myApplication, "Book" + myNextBook++);
            List.Add(book);
            book.Activate();
            return book;
        }

        /// <summary>
        /// Nothing is read from disk: a workbook not yet open comes up empty, named after the file.
        /// </summary>
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null)
        {
            WorkbookClass book = List.FirstOrDefault(b => string.Equals(b.FullName, Filename, StringComparison.OrdinalIgnoreCase));
            if (book == null)
            {
                book = new WorkbookClass(myApplication, System.IO.Path.GetFileName(Filename)) { FilePath = Filename };
                List.Add(book);
                myApplication.Raise(ApplicationClass.WorkbookOpenId, book);
            }
            book.Activate();
            return book;
        }

        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();
    }
}
