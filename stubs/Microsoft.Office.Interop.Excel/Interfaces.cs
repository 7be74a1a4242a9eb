// Stand-in for the Excel primary interop assembly (Microsoft.Office.Interop.Excel), which these machines
// lack: the COM interfaces keep their interop names and shape (Application, Workbook, Worksheet, Range
// ...), with only the members the solution calls. Parameters Excel types as VARIANT stay object; an
// omitted one may be passed as Type.Missing or null. The in-memory classes beside this file
// (ApplicationClass and the objects it hands out) implement them.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public interface _Application
    {
        Application Application { get; }
        Workbooks Workbooks { get; }
        Workbook ActiveWorkbook { get; }
        object ActiveSheet { get; }
        Range ActiveCell { get; }
        object Selection { get; }
        string Version { get; }
        int Build { get; }
        int Hwnd { get; }
        string UserName { get; set; }
        bool Visible { get; set; }
        bool ScreenUpdating { get; set; }
        bool DisplayAlerts { get; set; }
        bool EnableEvents { get; set; }
        bool Interactive { get; set; }
        bool Iteration { get; set; }
        XlCalculation Calculation { get; set; }
        XlMousePointer Cursor { get; set; }
        XlEnableCancelKey EnableCancelKey { get; set; }
        bool AskToUpdateLinks { get; set; }
        bool TransitionNavigKeys { get; set; }
        bool DisplayFormulaBar { get; set; }
        bool RegisterXLL(string Filename);
        object StatusBar { get; set; }
        object CutCopyMode { get; set; }
        MultiThreadedCalculation MultiThreadedCalculation { get; }
        Microsoft.Office.Core.CommandBars CommandBars { get; }
        object get_International(object Index);
        Range get_Range(object Cell1, object Cell2 = null);
        Range Union(Range Arg1, Range Arg2, object Arg3 = null);
        object Evaluate(object Name);
        void Calculate();
        void Undo();
        void Quit();
        object InputBox(string Prompt, object Title = null, object Default = null, object Left = null, object Top = null, object HelpFile = null, object HelpContextID = null, object Type = null);
    }

    /// <summary>
    /// In the interop assembly Application also inherits AppEvents_Event; here it inherits only
    /// _Application, so no application event such as WorkbookActivate can be subscribed.
    /// </summary>
    public interface Application : _Application
    {
    }

    public interface MultiThreadedCalculation
    {
        bool Enabled { get; set; }
    }

    public interface Workbooks : IEnumerable
    {
        int Count { get; }
        Workbook this[object Index] { get; }
        Workbook Add(object Template = null);
        Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null);
    }

    public interface _Workbook
    {
        Application Application { get; }
        object Parent { get; }
        string Name { get; }
        string FullName { get; }
        string Path { get; }
        Sheets Worksheets { get; }
        Sheets Sheets { get; }
        Names Names { get; }
        object ActiveSheet { get; }
        object CustomDocumentProperties { get; }
        bool Saved { get; set; }
        bool ProtectStructure { get; }
        XlFileFormat FileFormat { get; }
        void Activate();
        void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null);
        void Save();
        void SaveAs(object Filename, object FileFormat = null);
        void SaveCopyAs(object Filename);
        void Protect(object Password = null, object Structure = null);
        void Unprotect(object Password = null);
        object LinkSources(object Type = null);
        void BreakLink(string Name, int Type = 1);
        Connections Connections { get; }
        PivotCaches PivotCaches();
    }

    /// <summary>
    /// Excel's Workbook also inherits WorkbookEvents_Event; here it has no events.
    /// </summary>
    public interface Workbook : _Workbook
    {
    }

    public interface Sheets : IEnumerable
    {
        int Count { get; }
        object this[object Index] { get; }
        object Add(object Before = null, object After = null, object Count = null, object Type = null);
    }

    public interface _Worksheet
    {
        Application Application { get; }
        object Parent { get; }
        string Name { get; set; }
        int Index { get; }
        XlSheetVisibility Visible { get; set; }
        Range Cells { get; }
        Range Rows { get; }
        Range Columns { get; }
        Range UsedRange { get; }
        Names Names { get; }
        CustomProperties CustomProperties { get; }
        ListObjects ListObjects { get; }
        Shapes Shapes { get; }
        bool ProtectContents { get; }
        bool AutoFilterMode { get; set; }
        bool DisplayPageBreaks { get; set; }
        Range get_Range(object Cell1, object Cell2 = null);
        object PivotTables(object Index = null);
        object ChartObjects(object Index = null);
        Pictures Pictures();
        object Pictures(object Index);
        object Evaluate(object Name);
        void Activate();
        void Calculate();
        void Copy(object Before = null, object After = null);
        void Delete();
        void Protect(object Password = null);
        void Unprotect(object Password = null);
        void ResetAllPageBreaks();
        void SaveAs(string Filename, object FileFormat = null);
    }

    /// <summary>
    /// Excel's Worksheet also inherits DocEvents_Event; here it has no events.
    /// </summary>
    public interface Worksheet : _Worksheet
    {
    }

    public interface Range : IEnumerable
    {
        Application Application { get; }
        object Parent { get; }
        Worksheet Worksheet { get; }
        Range this[object RowIndex, object ColumnIndex] { get; }
        Range Cells { get; }
        Range Rows { get; }
        Range Columns { get; }
        Range EntireRow { get; }
        Range EntireColumn { get; }
        Areas Areas { get; }
        Range MergeArea { get; }
        int Row { get; }
        int Column { get; }
        int Count { get; }
        /// <summary>
        /// In Excel, Value takes an optional RangeValueDataType argument; here it is a plain
        /// property, so only the default form of the value exists.
        /// </summary>
        object Value { get; set; }
        object Value2 { get; set; }
        object Formula { get; set; }
        object FormulaLocal { get; set; }
        object Formula2 { get; set; }
        object Formula2Local { get; set; }
        string Text { get; }
        object HasFormula { get; }
        object Hidden { get; set; }
        object NumberFormat { get; set; }
        object Locked { get; set; }
        object HorizontalAlignment { get; set; }
        object IndentLevel { get; set; }
        double OutlineLevel { get; set; }
        int PageBreak { get; set; }
        /// <summary>
        /// In Excel, MergeCells is a read/write Variant; here it is a read-only bool, so cells
        /// cannot be merged or unmerged through it.
        /// </summary>
        bool MergeCells { get; }
        /// <summary>
        /// Excel gives Left, Top, Width and Height as Variants holding points as doubles, which may
        /// be fractional; the int type here cannot carry fractions.
        /// </summary>
        int Left { get; }
        int Top { get; }
        int Width { get; }
        int Height { get; }
        Font Font { get; }
        Interior Interior { get; }
        Borders Borders { get; }
        FormatConditions FormatConditions { get; }
        Range DirectPrecedents { get; }
        Range DirectDependents { get; }
        string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null);
        Range Offset(object RowOffset = null, object ColumnOffset = null);
        Range Resize(object RowSize = null, object ColumnSize = null);
        Range Find(object What, object After = null, object LookIn = null, object LookAt = null, object SearchOrder = null, XlSearchDirection SearchDirection = XlSearchDirection.xlNext, object MatchCase = null, object MatchByte = null, object SearchFormat = null);
        bool Replace(object What, object Replacement, object LookAt = null, object SearchOrder = null, object MatchCase = null, object MatchByte = null, object SearchFormat = null, object ReplaceFormat = null);
        Range SpecialCells(XlCellType Type, object Value = null);
        object NavigateArrow(object TowardPrecedent = null, object ArrowNumber = null, object LinkNumber = null);
        object ShowPrecedents(object Remove = null);
        object ShowDependents(object Remove = null);
        object Copy(object Destination = null);
        object PasteSpecial(XlPasteType Paste = XlPasteType.xlPasteAll, XlPasteSpecialOperation Operation = XlPasteSpecialOperation.xlPasteSpecialOperationNone, object SkipBlanks = null, object Transpose = null);
        object Insert(object Shift = null, object CopyOrigin = null);
        object Delete(object Shift = null);
        object Clear();
        object ClearContents();
        void Merge(object Across = null);
        bool AutoFit();
        void Activate();
        void Select();
        void Calculate();
        void Dirty();
    }

    public interface Areas : IEnumerable
    {
        int Count { get; }
        Range this[int Index] { get; }
    }

    public interface Font
    {
        double Color { get; set; }
        bool Bold { get; set; }
        bool Italic { get; set; }
        double Size { get; set; }
    }

    public interface Interior
    {
        double Color { get; set; }
    }

    public interface Borders
    {
        Border this[XlBordersIndex Index] { get; }
    }

    public interface Border
    {
        object LineStyle { get; set; }
        object Weight { get; set; }
        double Color { get; set; }
    }

    public interface FormatConditions
    {
        int Count { get; }
        void Delete();
    }

    public interface Name
    {
        string Name { get; set; }
        string RefersTo { get; set; }
        Range RefersToRange { get; }
        bool Visible { get; set; }
        XlXLMMacroType MacroType { get; }
        object Parent { get; }
        void Delete();
    }

    public interface Names : IEnumerable
    {
        int Count { get; }
        Name Item(object Index = null, object IndexLocal = null, object RefersTo = null);
        Name Add(object Name = null, object RefersTo = null, object Visible = null, object MacroType = null, object ShortcutKey = null, object Category = null, object NameLocal = null, object RefersToLocal = null, object CategoryLocal = null, object RefersToR1C1 = null, object RefersToR1C1Local = null);
    }

    public interface CustomProperty
    {
        string Name { get; set; }
        object Value { get; set; }
        void Delete();
    }

    public interface CustomProperties : IEnumerable
    {
        int Count { get; }
        CustomProperty Add(string Name, object Value);
    }

    public interface ListObject
    {
        string Name { get; set; }
        Range Range { get; }
        Range HeaderRowRange { get; }
        Range DataBodyRange { get; }
        Range TotalsRowRange { get; }
        bool ShowTotals { get; set; }
        bool ShowAutoFilter { get; set; }
        void Delete();
        void Unlist();
    }

    public interface ListObjects : IEnumerable
    {
        int Count { get; }
        ListObject this[object Index] { get; }
        ListObject Add(XlListObjectSourceType SourceType = XlListObjectSourceType.xlSrcRange, object Source = null, object LinkSource = null, XlYesNoGuess XlListObjectHasHeaders = XlYesNoGuess.xlGuess, object Destination = null);
    }

    public interface PivotCache
    {
        bool OLAP { get; }
        int MaxDrillthroughRecords { get; set; }
        WorkbookConnection WorkbookConnection { get; }
        PivotTable CreatePivotTable(object TableDestination, object TableName = null, object ReadData = null, object DefaultVersion = null);
    }

    public interface PivotCaches : IEnumerable
    {
        int Count { get; }
        PivotCache Create(XlPivotTableSourceType SourceType, object SourceData = null, object Version = null);
    }

    public interface Connections : IEnumerable
    {
        int Count { get; }
        WorkbookConnection Item(object Index);
        WorkbookConnection Add2(string Name, string Description, object ConnectionString, object CommandText, object lCmdtype = null, object CreateModelConnection = null, object ImportRelationships = null);
    }

    public interface WorkbookConnection
    {
        string Name { get; set; }
        string Description { get; set; }
        XlConnectionType Type { get; }
        OLEDBConnection OLEDBConnection { get; }
        void Delete();
    }

    public interface OLEDBConnection
    {
        object Connection { get; set; }
        object CommandText { get; set; }
        XlCmdType CommandType { get; set; }
        string SourceConnectionFile { get; set; }
    }

    public interface PivotTable
    {
        string Name { get; set; }
        string _Default { get; set; }
        Range TableRange2 { get; }
        PivotCache PivotCache();
        object RefreshTable();
    }

    public interface PivotTables : IEnumerable
    {
        int Count { get; }
        PivotTable Item(object Index);
    }

    public interface ChartTitle
    {
        string Text { get; set; }
    }

    public interface ChartArea
    {
        object Copy();
    }

    public interface Chart
    {
        string Name { get; }
        ChartTitle ChartTitle { get; }
        ChartArea ChartArea { get; }
        void SetSourceData(Range Source, object PlotBy = null);
    }

    public interface ChartObject
    {
        string Name { get; set; }
        Chart Chart { get; }
        double Width { get; set; }
        double Height { get; set; }
        object CopyPicture(XlPictureAppearance Appearance = XlPictureAppearance.xlScreen, XlCopyPictureFormat Format = XlCopyPictureFormat.xlPicture);
        object Delete();
    }

    public interface ChartObjects : IEnumerable
    {
        int Count { get; }
        ChartObject Item(object Index);
        ChartObject Add(double Left, double Top, double Width, double Height);
    }

    public interface Shape
    {
        string Name { get; set; }
        void Delete();
    }

    public interface Shapes : IEnumerable
    {
        int Count { get; }
        Shape Item(object Index);
        Shape AddPicture(string Filename, Microsoft.Office.Core.MsoTriState LinkToFile, Microsoft.Office.Core.MsoTriState SaveWithDocument, float Left, float Top, float Width, float Height);
    }

    public interface Picture
    {
        string Name { get; set; }
        object Delete();
    }

    public interface Pictures : IEnumerable
    {
        int Count { get; }
        Picture Item(object Index);
    }

    /// <summary>
    /// Because Application declares no events here, nothing in these interfaces raises this
    /// handler.
    /// </summary>
    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);
}
