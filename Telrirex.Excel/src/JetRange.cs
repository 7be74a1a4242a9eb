using Telrirex.Excel.Shared.Enums;
using Telrirex.Excel.Shared.Interfaces;
using Telrirex.Excel.Shared.Models;
using Telrirex.Functions;
using GartaDex;
using GartaDex.Resources;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using MsoCore = Microsoft.Office.Core;

namespace Telrirex.Excel
{
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Owns the wrapped Excel.Range and releases it on Dispose or finalization. COM objects fetched
    /// along the way (Rows, Font, Interior, Borders and others) are released in finally blocks.
    /// </summary>
    [DebuggerDisplay("{GetAddress()}")]
    internal class JetRange : IJetRange, IDisposable
    {
        private const int MaxTextValueLength = 255;
        private const double MinFontSize = 1.0;
        private const double MaxFontSize = 409.55;

        private Excel.Range Range { get; set; }

        /// <summary>
        /// Bottom-right cell, passed to Find as the starting point so the search covers the first
        /// cell first.
        /// </summary>
        private Excel.Range LastCell
        {
            get
            {
                Excel.Range rows = Range.Rows;
                Excel.Range columns = Range.Columns;

                try
                {
                    return Range.Cells[(int)rows.Count, (int)columns.Count];
                }
                finally
                {
                    Marshal.ReleaseComObject(rows);
                    Marshal.ReleaseComObject(columns);
                }
            }
        }

        private bool Disposed
        {
            get;
            set;
        }

        public JetRange(Excel.Range range)
        {
            Range = range ?? throw new ArgumentNullException("range");
        }

        /// <summary>
        /// Row and column are 1-based and relative to this range. The checked path throws
        /// IndexOutOfRangeException outside it. The unchecked path passes the indices to Excel as
        /// they are, e.g. [0,1] on B2:C3 gives B1.
        /// </summary>
        public IJetRange this[int row, int column, bool @unchecked = false]
        {
            get
            {
                if (@unchecked)
                {
                    return new JetRange(Range[row, column]);
                }

                Excel.Range rows = null;
                Excel.Range columns = null;

                try
                {
                    rows = Range.Rows;
                    columns = Range.Columns;

                    if ((row >= 1) && (column >= 1) && (row <= rows.Count) && (column <= columns.Count))
                    {
                        return new JetRange(Range[row, column]);
                    }

                    throw new IndexOutOfRangeException();
                }
                finally
                {
                    if (rows != null)
                    {
                        Marshal.ReleaseComObject(rows);
                    }

                    if (columns != null)
                    {
                        Marshal.ReleaseComObject(columns);
                    }
                }
            }
        }

        /// <summary>
        /// Always returns a 1-based 2-D array. For a single cell Excel returns a bare string, which
        /// is wrapped in a 1x1 array so callers can index [1,1] either way. Out-of-memory on large
        /// ranges becomes a BelroTiaException naming the address.
        /// </summary>
        public object[,] FormulaList
        {
            get
            {
                object formulaObj;
                try
                {
                    formulaObj = Range.Formula;
                }
                catch (OutOfMemoryException ex)
                {
                    throw new BelroTiaException(string.Format(StringResources.UnableToGetRangeFormulaMessage, GetAddress()), ex);
                }

                if (formulaObj is string)
                {
                    Array arr = Array.CreateInstance(typeof(object), new int[] { 1, 1 }, new int[] { 1, 1 }); // Create a 2D array to return
                    arr.SetValue(formulaObj, 1, 1);
                    return (object[,])arr;
                }

                return (object[,])formulaObj;
            }
        }

        /// <summary>
        /// Same as FormulaList, in the user's locale syntax.
        /// </summary>
        public object[,] FormulaLocalList
        {
            get
            {
                object formulaObj;
                try
                {
                    formulaObj = Range.FormulaLocal;
                }
                catch (OutOfMemoryException ex)
                {
                    throw new BelroTiaException(string.Format(StringResources.UnableToGetRangeFormulaMessage, GetAddress()), ex);
                }

                if (formulaObj is string)
                {
                    Array arr = Array.CreateInstance(typeof(object), new int[] { 1, 1 }, new int[] { 1, 1 }); // Create a 2D array to return
                    arr.SetValue(formulaObj, 1, 1);
                    return (object[,])arr;
                }

                return (object[,])formulaObj;
            }
        }

        /// <summary>
        /// Formula of the first cell only: for a multi-cell range element [1,1] is taken. Null
        /// gives an empty string.
        /// </summary>
        public string FormulaString
        {
            get
            {
                object formula;

                try
                {
                    formula = Range.Formula;
                }
                catch (OutOfMemoryException ex)
                {
                    throw new BelroTiaException(string.Format(StringResources.UnableToGetRangeFormulaMessage, GetAddress()), ex);
                }

                if ((this.Count > 1) && (formula is Array))
                {
                    formula = ((object[,])formula)[1, 1];
                }

                return (formula != null) ? formula.ToString() : string.Empty;
            }
        }

        public string FormulaLocalString
        {
            get
            {
                object formula;
                
                try
                {
                    formula = Range.FormulaLocal;
                }
                catch (OutOfMemoryException ex)
                {
                    throw new BelroTiaException(string.Format(StringResources.UnableToGetRangeFormulaMessage, GetAddress()), ex);
                }

                if ((this.Count > 1) && (formula is Array))
                {
                    formula = ((object[,])formula)[1, 1];
                }

                return (formula != null) ? formula.ToString() : string.Empty;
            }
        }

        /// <summary>
        /// On builds 12325 and later the Formula2 property is set by name through late binding. Any
        /// failure there is logged and the classic Formula property is written instead. Older
        /// builds always use Formula.
        /// </summary>
        public object Formula
        {
            set
            {
                if (this.ApplicationBuild >= 12325)
                {
                    try
                    {
                        this.Range.GetType().InvokeMember("Formula2", BindingFlags.SetProperty, null, this.Range, new object[] { value });
                    }
                    catch (Exception e) {
                        JetLogger.Instance.Log(e);
                        this.Range.Formula = value;
                    }
                }
                else
                {
                    this.Range.Formula = value;
                }
            }
        }

        /// <summary>
        /// Same scheme as Formula, using Formula2Local and FormulaLocal.
        /// </summary>
        public object FormulaLocal
        {
            set
            {
                if (this.ApplicationBuild >= 12325)
                {
                    try
                    {
                        this.Range.GetType().InvokeMember("Formula2Local", BindingFlags.SetProperty, null, this.Range, new object[] { value });
                    }
                    catch (Exception ex)
                    {
                        JetLogger.Instance.Log(ex);
                        this.Range.FormulaLocal = value;
                    }
                }
                else
                {
                    this.Range.FormulaLocal = value;
                }
            }
        }

        /// <summary>
        /// If reading Value throws, Value2 is returned instead, which has no Date or Currency
        /// types, so callers may receive either form.
        /// </summary>
        public object Value {
            get
            {
                try
                {
                    return this.Range.Value;
                }
                catch (Exception e)
                {
                    JetLogger.Instance.Log(e);
                    return this.Range.Value2;
                }
            }
            set
            {
                this.Range.Value = value;
            }
        }

        public object Value2 {
            get
            {
                try
                {
                    return this.Range.Value2;
                }
                catch (Exception ex)
                {
                    JetLogger.Instance.Log(ex);
                    throw;
                }
            }
            set
            {
                this.Range.Value2 = value;
            }
        }

        /// <summary>
        /// Text of the first cell. Numbers arrive as double, so only error values come through as
        /// int; codes defined in ExcelErrorCodes map to the localized error texts.
        /// </summary>
        public string ValueString
        {
            get
            {
                object value = this.Value;
                // Get the value of the first cell.
                if ((this.Count > 1) && (value is Array))
                {
                    value = ((object[,])value)[1, 1];
                }

                if (value == null)
                {
                    return string.Empty;
                }

                if (value is int)
                {
                    if (Enum.IsDefined(typeof(Shared.Enums.ExcelErrorCodes), value))
                    {
                        switch ((Shared.Enums.ExcelErrorCodes)value)
                        {
                            case Shared.Enums.ExcelErrorCodes.Name:
                                return TagResources.ExcelNameError;
                            case Shared.Enums.ExcelErrorCodes.Num:
                                return TagResources.ExcelNumError;
                            case Shared.Enums.ExcelErrorCodes.NA:
                                return TagResources.ExcelNAError;
                            case Shared.Enums.ExcelErrorCodes.Ref:
                                return TagResources.ExcelRefError;
                            case Shared.Enums.ExcelErrorCodes.Value:
                                return TagResources.ExcelValueError;
                            case Shared.Enums.ExcelErrorCodes.Null:
                                return TagResources.ExcelNullError;
                            case Shared.Enums.ExcelErrorCodes.Div0:
                                return TagResources.ExcelDiv0Error;
                        }
                    }
                }

                return value.ToString();
            }
        }

        /// <summary>
        /// A non-array value, including null from an empty single cell, becomes element [1,1] of a
        /// 1-based 1x1 array.
        /// </summary>
        private object[,] RangeValueToMatrix(object rangeValue)
        {
            if (rangeValue is Array)
            {
                return (object[,])rangeValue;
            }

            Array arr = Array.CreateInstance(typeof(object), new int[] { 1, 1 }, new int[] { 1, 1 }); // Create a 2D array to return
            arr.SetValue(rangeValue, 1, 1);
            return (object[,])arr;
        }

        public object[,] ValueList
        {
            get
            {
                return RangeValueToMatrix(Value);
            }
        }

        public object[,] Value2List
        {
            get
            {
                return RangeValueToMatrix(Value2);
            }
        }

        /// <summary>
        /// One matrix per area, because Value on a multi-area range covers only the first area.
        /// Each area falls back to Value2 when Value throws.
        /// </summary>
        public List<object[,]> ValueLists
        {
            get
            {
                List<object[,]> retVal = new List<object[,]>();

                foreach (Excel.Range range in this.Range.Areas)
                {
                    object value = null;

                    try
                    {
                        value = range.Value;
                    }
                    catch
                    {
                        value = range.Value2;
                    }

                    retVal.Add(RangeValueToMatrix(value));
                }

                return retVal;
            }
        }

        public int Row
        {
            get { return this.Range.Row; }
        }

        public int Column
        {
            get { return this.Range.Column; }
        }

        public long Count
        {
            get { return GetCount(this.Range); }
        }

        public IJetWorksheet Parent
        {
            get { return new JetWorksheet((Excel.Worksheet)this.Range.Parent); }
        }

        public JetRange EntireRow
        {
            get { return new JetRange(Range.EntireRow); }
        }

        public IJetRange EntireReplicationRow
        {
            get { return EntireRow; }
        }

        public JetRange EntireColumn
        {
            get { return new JetRange(Range.EntireColumn); }
        }

        public IJetRange EntireReplicationColumn
        {
            get { return EntireColumn; }
        }

        public JetRange Rows
        {
            get { return new JetRange(Range.Rows); }
        }

        public IJetRange ReplicationRows
        {
            get { return Rows; }
        }

        public JetRange Columns
        {
            get { return new JetRange(Range.Columns); }
        }

        public IJetRange ReplicationColumns
        {
            get { return Columns; }
        }

        /// <summary>
        /// Absolute bottom row, e.g. B2:C5 gives 2 + 4 - 1 = 5.
        /// </summary>
        public int LastRow
        {
            get { return this.Row + (int)this.Rows.Count - 1; }
        }

        public int LastColumn
        {
            get { return this.Column + (int)this.Columns.Count - 1; }
        }

        public void Activate()
        {
            Range.Activate();
        }

        public bool Hidden
        {
            get { return (bool)Range.Hidden; }
            set { Range.Hidden = value; }
        }

        /// <summary>
        /// Excel reports null when only some cells hold formulas; that maps to Mixed.
        /// </summary>
        public RangeHasFormula HasFormula
        {
            get
            {
                object retVal = Range.HasFormula;

                if ((retVal == null) || (retVal is DBNull))
                {
                    return RangeHasFormula.Mixed;
                }
                else if ((bool)retVal)
                {
                    return RangeHasFormula.True;
                }
                else
                {
                    return RangeHasFormula.False;
                }
            }
        }

        /// <summary>
        /// Excel throws COMException when there are no precedents; that and a null result both give
        /// null.
        /// </summary>
        public IJetRange DirectPrecedents
        {
            get
            {
                try
                {
                    Excel.Range directPrecedentsRange = this.Range.DirectPrecedents;

                    if (directPrecedentsRange != null)
                    {
                        return new JetRange(directPrecedentsRange);
                    }
                }
                catch (COMException)
                {
                    return null;
                }

                return null;
            }
        }

        /// <summary>
        /// Same as DirectPrecedents, for dependents.
        /// </summary>
        public IJetRange DirectDependents
        {
            get
            {
                try
                {
                    Excel.Range dependentsRange = this.Range.DirectDependents;

                    if (dependentsRange != null)
                    {
                        return new JetRange(dependentsRange);
                    }
                }
                catch (COMException)
                {
                    return null;
                }

                return null;
            }
        }

        public Color FontColor
        {
            get
            {
                Excel.Font font = Range.Font;
                try
                {
                    return ColorExtensions.FromDouble(font.Color);
                }
                finally
                {
                    Marshal.ReleaseComObject(font);
                }
            }
            set
            {
                Excel.Font font = Range.Font;
                try
                {
                    font.Color = value.ToDouble();
                }
                finally
                {
                    Marshal.ReleaseComObject(font);
                }
            }
        }

        public bool Bold
        {
            get
            {
                Excel.Font font = Range.Font;
                try
                {
                    return font.Bold;
                }
                finally
                {
                    Marshal.ReleaseComObject(font);
                }
            }
            set
            {
                Excel.Font font = Range.Font;
                try
                {
                    font.Bold = value;
                }
                finally
                {
                    Marshal.ReleaseComObject(font);
                }
            }
        }

        public bool Italic
        {
            get
            {
                Excel.Font font = Range.Font;
                try
                {
                    return font.Italic;
                }
                finally
                {
                    Marshal.ReleaseComObject(font);
                }
            }
            set
            {
                Excel.Font font = Range.Font;
                try
                {
                    font.Italic = value;
                }
                finally
                {
                    Marshal.ReleaseComObject(font);
                }
            }
        }

        public Color BackgroundColor
        {
            get
            {
                Excel.Interior interior = Range.Interior;
                try
                {
                    return ColorExtensions.FromDouble(interior.Color);
                }
                finally
                {
                    Marshal.ReleaseComObject(interior);
                }
            }
            set
            {
                // The current color is read first, and an equivalent color is not written again.
                if (!value.EquivalentTo(this.BackgroundColor))
                {
                    Excel.Interior interior = Range.Interior;
                    try
                    {
                        interior.Color = value.ToDouble();
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(interior);
                    }
                }
            }
        }

        public double OutlineLevel
        {
            get
            {
                Excel.Range rows = Range.EntireRow;
                try
                {
                    return rows.OutlineLevel;
                }
                finally
                {
                    Marshal.ReleaseComObject(rows);
                }
            }
            set
            {
                Excel.Range rows = Range.EntireRow;
                try
                {
                    rows.OutlineLevel = value;
                }
                finally
                {
                    Marshal.ReleaseComObject(rows);
                }
            }
        }

        /// <summary>
        /// Null when the cells have different indent levels.
        /// </summary>
        public int? IndentLevel
        {
            get
            {
                return (Range.IndentLevel is DBNull) ? new int?() : (int?)Range.IndentLevel;
            }
        }

        public HorizontalAlignments HorizontalAlignment
        {
            get
            {
                return (HorizontalAlignments)Range.HorizontalAlignment;
            }
            set
            {
                Range.HorizontalAlignment = (int)value;
            }
        }

        public int ApplicationVersion
        {
            get {
                Excel.Application application = this.Range.Application;

                try
                {
                    return ExcelApplication.GetMajorVersion(application);
                }
                finally
                {
                    Marshal.ReleaseComObject(application);
                }
            }
        }

        public int ApplicationBuild {
            get
            {
                Excel.Application application = this.Range.Application;

                try
                {
                    return application.Build;
                }
                finally
                {
                    Marshal.ReleaseComObject(application);
                }
            }
        }

        public Excel.XlPageBreak PageBreak
        {
            set { Range.PageBreak = (int)value; }
        }

        /// <summary>
        /// Breadth-first walk over all precedents, starting from this range, which is itself left
        /// out. The list is reversed, so the farthest precedents come first and the direct ones
        /// last. A visited set keeps each cell to a single appearance.
        /// </summary>
        public IEnumerable<JetRange> GetPrecedents()
        {
            List<JetRange> precedentRangesList = new List<JetRange>();
            
            Queue<JetRange> queue = new Queue<JetRange>(); // Queue for Breadth First Search implementation
            queue.Enqueue(this);
            HashSet<JetRange> visited = new HashSet<JetRange>();
            visited.Add(this);

            while (queue.Count > 0)
            {
                JetRange queueItem = queue.Dequeue();
                if (!this.Equals(queueItem)) {
                    precedentRangesList.Add(queueItem);
                }

                foreach (JetRange childItem in GetDirectPrecedents(queueItem))
                {
                    if (visited.Add(childItem))
                    {
                        queue.Enqueue(childItem);
                    }
                }
            }

            precedentRangesList.Reverse();

            return precedentRangesList;
        }

        public IEnumerable<JetRange> GetDirectPrecedents()
        {
            return GetDirectPrecedents(this);
        }

        /// <summary>
        /// Works through Excel's tracer arrows. ShowDependents(false) draws them,
        /// NavigateArrow(false, n) returns the target of arrow n, and ShowDependents(true) removes
        /// them at the end. Navigating changes Excel's selection. Targets are added as whole
        /// ranges, not split into cells.
        /// </summary>
        public IEnumerable<JetRange> GetDirectDependents()
        {
            List<JetRange> retVal = new List<JetRange>();

            this.Range.ShowDependents(false);

            int navigateArrowIndex = 1;

            Excel.Range dependentCell = this.Range.NavigateArrow(false, navigateArrowIndex) as Excel.Range;

            if (dependentCell != null)
            {
                JetRange rangeItem = new JetRange(dependentCell);

                HashSet<JetRange> rangeItemCells = GetRangeCells(rangeItem);

                // The walk stops when the target contains this cell or Excel returns null, which
                // marks the end of the arrows.
                while (!rangeItemCells.Contains(this))
                {
                    retVal.Add(rangeItem);

                    navigateArrowIndex++;

                    dependentCell = this.Range.NavigateArrow(false, navigateArrowIndex) as Excel.Range;

                    if (dependentCell == null)
                    {
                        break;
                    }

                    rangeItem = new JetRange(dependentCell);
                    rangeItemCells = GetRangeCells(rangeItem);
                }

                retVal.AddRange(GetLinkArrowCells(this, false));
            }

            this.Range.ShowDependents(true);

            return retVal;
        }

        /// <summary>
        /// Same arrow walk as GetDirectDependents, toward precedents. Each target is split into
        /// single cells before it is added, so the search in GetPrecedents only ever queues single
        /// cells.
        /// </summary>
        private List<JetRange> GetDirectPrecedents(JetRange parent)
        {
            List<JetRange> retVal = new List<JetRange>();

            parent.Range.ShowPrecedents(false);

            int navigateArrowIndex = 1;

            Excel.Range precedentCell = parent.Range.NavigateArrow(true, navigateArrowIndex) as Excel.Range;

            if (precedentCell != null)
            {
                JetRange rangeItem = new JetRange(precedentCell);

                HashSet<JetRange> rangeItemCells = GetRangeCells(rangeItem);

                while (!rangeItemCells.Contains(parent))
                {
                    retVal.AddRange(rangeItemCells);

                    navigateArrowIndex++;

                    precedentCell = parent.Range.NavigateArrow(true, navigateArrowIndex) as Excel.Range;

                    if (precedentCell == null)
                    {
                        break;
                    }

                    rangeItem = new JetRange(precedentCell);
                    rangeItemCells = GetRangeCells(rangeItem);
                }

                retVal.AddRange(GetLinkArrowCells(parent, true));
            }

            parent.Range.ShowPrecedents(true);

            return retVal;
        }

        /// <summary>
        /// Starts at link 2 of arrow 1, because link 1 is the target the arrow loop already
        /// visited. A COMException ends the scan and keeps what was collected so far.
        /// </summary>
        private IEnumerable<JetRange> GetLinkArrowCells(JetRange parent, bool towardsPrecedents)
        {
            List<JetRange> retVal = new List<JetRange>();

            try
            {
                int linkNumber = 2;

                Excel.Range linkedCell = parent.Range.NavigateArrow(towardsPrecedents, 1, linkNumber) as Excel.Range;
                JetRange rangeItem = new JetRange(linkedCell);
                HashSet<JetRange> rangeItemCells = GetRangeCells(rangeItem);

                while (!rangeItemCells.Contains(parent))
                {
                    retVal.Add(rangeItem);

                    linkNumber++;

                    linkedCell = parent.Range.NavigateArrow(towardsPrecedents, 1, linkNumber) as Excel.Range;

                    if (linkedCell == null)
                    {
                        break;
                    }

                    rangeItem = new JetRange(linkedCell);
                    rangeItemCells = GetRangeCells(rangeItem);
                }
            }
            catch (COMException)
            {
            }

            return retVal;
        }

        public bool ContainsConditionalFormat
        {
            get { return Range.FormatConditions.Count > 0;  }
        }

        /// <summary>
        /// Compares bounding rectangles in (column, row) space. B2:C3 becomes Rectangle(2,2,2,2),
        /// spanning x 2 to 4, so it does not intersect D2 at x 4 to 5, which only touches its edge.
        /// </summary>
        public bool IntersectsAnyRange(params IJetRange[] ranges)
        {
            if (ranges == null)
            {
                throw new System.ArgumentNullException("ranges");
            }

            Rectangle firstRect = RangeToRectangle(this);

            foreach (IJetRange otherRange in ranges)
            {
                Rectangle secondRect = RangeToRectangle(otherRange);

                if (firstRect.IntersectsWith(secondRect))
                {
                    return true;
                }
            }

            return false;
        }

        private Rectangle RangeToRectangle(IJetRange range)
        {
            int width = range.LastColumn - range.Column + 1;
            int height = range.LastRow - range.Row + 1;

            return new Rectangle(range.Column, range.Row, width, height);
        }

        /// <summary>
        /// Excel's Union fails when the two ranges are on different sheets.
        /// </summary>
        public JetRange Union(JetRange range)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            Excel.Application application = this.Range.Application;

            try
            {
                return new JetRange(application.Union(this.Range, range.Range));
            }
            finally
            {
                Marshal.ReleaseComObject(application);
            }
        }

        public void Merge()
        {
            this.Range.Merge();
        }

        /// <summary>
        /// Two wrappers are equal when their external A1 addresses match, including workbook and
        /// sheet, whichever COM objects they hold. The HashSet lookups in the arrow walks rely on
        /// this to recognise the source cell again.
        /// </summary>
        public override bool Equals(object obj)
        {
            if ((obj == null) || this.GetType() != obj.GetType())
            {
                return false;
            }

            JetRange otherRange = obj as JetRange;

            if (otherRange == null)
            {
                return false;
            }

            string address = this.Range.get_Address(false, false, Excel.XlReferenceStyle.xlA1, true);
            string otherAddress = otherRange.Range.get_Address(false, false, Excel.XlReferenceStyle.xlA1, true);

            return (address.Equals(otherAddress));
        }

        /// <summary>
        /// Uses the same address as Equals, so equal wrappers hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Range.get_Address(false, false, Excel.XlReferenceStyle.xlA1, true).GetHashCode();
        }

        public void AddTag(string tag, params string[] values)
        {
            AddTag(tag, true, values);
        }

        /// <summary>
        /// Applies the tag to every non-null formula, then writes the matrix: first without useLocal
        /// and no fallback, then without useLocal and with the cell-by-cell fallback. Throws only
        /// if both report failure.
        /// </summary>
        public void AddTag(string tag, bool translate, params string[] values)
        {
            if (tag == null) {
                throw new ArgumentNullException ("tag");
            }

            if (tag == string.Empty) {
                throw new ArgumentException ("The tag cannot be null or empty.", "tag");
            }

            object [,] formulas = this.FormulaList;

            for (int i = 1; i <= formulas.GetLength(0); i++) {
                for (int j = 1; j <= formulas.GetLength(1); j++) {
                    if (formulas [i, j] != null) {
                        formulas [i, j] = JetTags.AddTag(formulas [i, j].ToString(), tag, translate, values);
                    }
                }
            }

            if (!(TrySetFormulaList (formulas, false, false) || TrySetFormulaList (formulas, false, true)))
            {
                throw new InvalidOperationException ("Tag " + tag + " could not be added to cell " + this.GetAddress () + ".");
            }
        }

        public bool AutoFitColumn()
        {
            Excel.Range column = this.Range.EntireColumn;

            try
            {
                return column.AutoFit();
            }
            finally
            {
                Marshal.ReleaseComObject(column);
            }
        }

        public bool AutoFitRow()
        {
            Excel.Range row = this.Range.EntireRow;

            try
            {
                return row.AutoFit();
            }
            finally
            {
                Marshal.ReleaseComObject(row);
            }
        }

        private HashSet<JetRange> GetRangeCells(JetRange range)
        {
            HashSet<JetRange> rangeItemCells = new HashSet<JetRange>();

            if (range.Count == 1)
            {
                rangeItemCells.Add(range);
            }
            else
            {
                rangeItemCells.AddRange(range.Cells);
            }

            return rangeItemCells;
        }

        /// <summary>
        /// Range.Count fails when the range has more cells than an int holds, e.g. a whole sheet of
        /// 1,048,576 x 16,384 = 17,179,869,184 cells. Rows times columns is then computed as long.
        /// </summary>
        private long GetCount(Excel.Range range)
        {
            try
            {
                return range.Count;
            }
            catch (COMException)
            {
                return (long)range.Rows.Count * (long)range.Columns.Count;
            }
        }

        /// <summary>
        /// Dirty comes first, so Calculate recomputes cells Excel considers up to date. COM
        /// failures are rethrown with their message only.
        /// </summary>
        public void Calculate()
        {
            try
            {
                Range.Dirty();
                Range.Calculate();
            }
            catch (COMException ex)
            {
                throw new ExcelCalculationException(ex.Message);
            }
        }

        public void Dirty()
        {
            Range.Dirty();
        }

        /// <summary>
        /// Looks only at the first cell's formula. Only tokens the tokenizer marks as the start of
        /// a function are compared with the names, ignoring case in the current culture.
        /// </summary>
        public bool CellContainsFormulas(params string[] functionNames)
        {
            if (functionNames == null)
            {
                throw new ArgumentNullException("functionNames");
            }
            HashSet<string> set = new HashSet<string>(functionNames, StringComparer.CurrentCultureIgnoreCase);

            foreach (FunctionToken reg in FunctionTokenizer.GetTokenizer(this.FormulaString))
            {
                if ((reg.Type == FunctionTokenType.Function) && (reg.Subtype == FunctionTokenSubtype.Start) && set.Contains(reg.Value))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Two stages. A substring scan for "NAME(" picks candidate cells cheaply, then each
        /// candidate is tokenized to confirm a real call. For example, "SUM(" also matches inside
        /// "DSUM(", and the tokenizer check then rejects that cell. Null, empty or blank-named
        /// lists throw ArgumentNullException.
        /// </summary>
        public bool ContainsFormulas(params string[] functionNames)
        {
            if ((functionNames == null) || (functionNames.Length == 0) || functionNames.Any(f => string.IsNullOrEmpty(f)))
            {
                throw new ArgumentNullException("functionNames");
            }

            string[] paramenNames = functionNames.Select(f => f + "(").ToArray();

            return FastFindContains(SearchDirection.DownColumns, paramenNames).Any(function => function.CellContainsFormulas(functionNames));
        }

        public bool ContainsTag(string tag)
        {
            return JetTags.ValueContainsTag(this.ValueString, tag);
        }

        public bool ContainsTag(string tag, bool conditional)
        {
            return JetTags.ValueContainsTag(this.ValueString, tag, conditional);
        }

        public string[] GetTagValues(string tag)
        {
            return JetTags.GetTagValues(this.FormulaString, tag);
        }

        public void ClearFindWhatParameter()
        {
            Range.Find(null, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, Excel.XlSearchDirection.xlNext, System.Type.Missing, System.Type.Missing, System.Type.Missing);
        }

        public void Copy(JetRange destination)
        {
            this.Range.Copy(destination.Range);
        }

        public void Copy(IJetRange destination)
        {
            this.Range.Copy((destination as JetRange)?.Range);
        }

        public void Copy() {
            this.Range.Copy(System.Type.Missing);
        }

        public void PasteSpecialMergeConditionalFormatting()
        {
            if (this.ApplicationVersion >= 14) //Excel 2010 introduced Paste of Conditional Formatting. Earlier versions shouldn't call this.
            {
                this.Range.PasteSpecial(Excel.XlPasteType.xlPasteAllMergingConditionalFormats, Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone);
            }
            else
            {
                throw new InvalidOperationException("Merging conditional formatting is only supported in Excel 2010 and later.");
            }
        }

        /// <summary>
        /// The wrapper is disposed here and must not be used afterwards.
        /// </summary>
        public void Delete()
        {
            this.Range.Delete();
            this.Dispose();
        }

        public void DeleteConditionalFormatting()
        {
            if (this.Range.FormatConditions.Count > 0)
            {
                this.Range.FormatConditions.Delete();
            }
        }

        /// <summary>
        /// Searches formulas, partial match, for each unique translation of the tag;
        /// searchDirection goes in as Excel's SearchOrder argument. Without after, the search
        /// starts after LastCell, so Excel's wrap-around begins at the first cell. Because Find
        /// wraps, hits not after 'after' by JetRangeComparer are dropped, and the earliest
        /// remaining hit is returned. Returns null when nothing matches.
        /// </summary>
        public JetRange Find(string formula, SearchDirection searchDirection, JetRange after = null)
        {
            if (string.IsNullOrEmpty(formula))
            {
                throw new ArgumentNullException("formula");
            }

            List<JetRange> matchedRanges = new List<JetRange>();
            JetRangeComparer comparer = new JetRangeComparer(searchDirection);

            Excel.Range startRange = (after == null) ? this.LastCell : after.Range;
            string[] uniqueTags = JetTags.GetUniqueTranslations(new string[] { formula });

            foreach (string s in uniqueTags)
            {
                Excel.Range range = Range.Find(s, startRange, Excel.XlFindLookIn.xlFormulas, Excel.XlLookAt.xlPart, searchDirection, Excel.XlSearchDirection.xlNext);

                if (range != null)
                {
                    JetRange reg = new JetRange(range);

                    if ((after == null) || comparer.Compare(reg, after) > 0)
                    {
                        matchedRanges.Add(reg);
                    }
                }
            }

            if (matchedRanges.Count > 0)
            {
                // With one cell, any hit can only be this cell.
                if (this.GetCount(Range.Cells) == 1)
                {
                    return SingleCellFind(after);
                }

                matchedRanges.Sort(comparer);

                return matchedRanges[0];
            }

            return null;
        }

        /// <summary>
        /// Same as the single-tag overload, for several tags at once.
        /// </summary>
        public JetRange Find(string[] formulas, SearchDirection searchDirection, JetRange after = null)
        {
            if (formulas == null)
            {
                throw new ArgumentNullException("formulas");
            }

            List<JetRange> matchedRanges = new List<JetRange>();
            JetRangeComparer comparer = new JetRangeComparer(searchDirection);

            Excel.Range startRange = (after == null) ? this.LastCell : after.Range;
            string[] uniqueTags = JetTags.GetUniqueTranslations(formulas);

            foreach (string s in uniqueTags)
            {
                Excel.Range range = Range.Find(s, startRange, Excel.XlFindLookIn.xlFormulas, Excel.XlLookAt.xlPart, searchDirection, Excel.XlSearchDirection.xlNext);

                if (range != null)
                {
                    JetRange reg = new JetRange(range);

                    if ((after == null) || comparer.Compare(reg, after) > 0)
                    {
                        matchedRanges.Add(reg);
                    }
                }
            }

            if (matchedRanges.Count > 0)
            {
                if (this.GetCount(Range.Cells) == 1)
                {
                    return SingleCellFind(after);
                }

                matchedRanges.Sort(comparer);

                return matchedRanges[0];
            }

            return null;
        }

        /// <summary>
        /// Avoids the exception thrown by Excel.Range.Find() when the range to search is only 1 cell.
        /// </summary>
        private JetRange SingleCellFind(JetRange after)
        {
            if (!this.Equals(after))
            {
                return this;
            }

            return null;
        }

        /// <summary>
        /// Find cells with formulas within the current range, faster than a loop across all the cells in the range. Throws an exception if formulaStartTags is null or empty.
        /// </summary>
        public IEnumerable<IJetRange> FastFindStartsWith(SearchDirection searchDirection, params string[] formulaStartTags)
        {
            return FastFindStartsWith(searchDirection, 1, 1, formulaStartTags);
        }

        public IEnumerable<IJetRange> FastFindStartsWith(SearchDirection searchDirection, bool inDesignMode, params string[] formulaStartTags)
        {
            return FastFindStartsWith(searchDirection, 1, 1, inDesignMode, formulaStartTags);
        }

        /// <summary>
        /// Find cells with formulas within the current range, faster than a loop across all the cells in the range. Throws an exception if formulaStartTags is null or empty.
        /// </summary>
        public IEnumerable<IJetRange> FastFindStartsWith(SearchDirection searchDirection, int afterRow, int afterColumn, params string[] formulaStartTags)
        {
            return FastFindStartsWith(searchDirection, afterRow, afterColumn, true, formulaStartTags);
        }

        /// <summary>
        /// Reads all formulas in one COM call and scans the array in memory. The returned scan is
        /// lazy, but this read happens at once. If the read fails, repeated Excel Find calls are
        /// used instead; they always start at the beginning of the range and ignore afterRow,
        /// afterColumn and inDesignMode.
        /// </summary>
        public IEnumerable<IJetRange> FastFindStartsWith(SearchDirection searchDirection, int afterRow, int afterColumn, bool inDesignMode, params string[] formulaStartTags)
        {
            if (formulaStartTags == null)
            {
                throw new ArgumentNullException("formulaStartTags");
            }

            if (formulaStartTags.Length == 0)
            {
                throw new ArgumentException("You must specify at least one tag with FastFind.", "formulaStartTags");
            }

            JetLogger Logger = JetLogger.Instance;
            Logger.Log();

            object[,] formulas = null;
            bool formulasOk = true;

            try
            {
                formulas = this.FormulaList;
            }
            catch (Exception e) {
                Logger.Log(e);
                formulasOk = false;
            }
            
            if (!formulasOk)
            {
                return FastFindStartsWithFallback(searchDirection, formulaStartTags);
            }
            else
            {
                return FastFindStartsWith(searchDirection, afterRow, afterColumn, formulaStartTags, formulas, inDesignMode);
            }
        }

        private IEnumerable<JetRange> FastFindStartsWith(SearchDirection searchDirection, int afterRow, int afterColumn, string[] formulaStartTags, object[,] formulas, bool inDesignMode = true)
        {
            // afterRow and afterColumn are sheet coordinates. The pair (1,1) means "from the
            // start" and is not translated.
            if ((afterRow != 1) || (afterColumn != 1))
            {
                TranslateFastFindStartPoint(searchDirection, formulas, ref afterRow, ref afterColumn);
            }

            int outerDimension = (searchDirection == SearchDirection.DownColumns) ? 0 : 1;
            int innerDimension = (searchDirection == SearchDirection.DownColumns) ? 1 : 0;
            int innerStart = (searchDirection == SearchDirection.DownColumns) ? afterColumn : afterRow;

            // Rows are the outer loop when searching Down, columns otherwise. Only the first outer
            // line starts at innerStart; later lines start at 1.
            for (int i = (searchDirection == SearchDirection.DownColumns) ? afterRow : afterColumn; i <= formulas.GetLength(outerDimension); i++)
            {
                for (int j = innerStart; j <= formulas.GetLength(innerDimension); j++)
                {
                    int row = (searchDirection == SearchDirection.DownColumns) ? i : j;
                    int column = (searchDirection == SearchDirection.DownColumns) ? j : i;

                    string cellValue = Convert.ToString(formulas[row, column]);

                    if (!string.IsNullOrEmpty(cellValue) && cellValue.StartsWith("="))
                    {
                        // A cell matching several start tags is yielded once per matching tag.
                        foreach (string startTag in formulaStartTags)
                        {
                            if (JetTags.StartsWith(cellValue, startTag))
                            {
                                JetRange reg = new JetRange(this.Range.Cells[row, column]);

                                if (!inDesignMode) { // It is VERY slow to make this check, we want to be sure to avoid it when we run this method in DesignMode.
                                    reg.Formula = cellValue;
                                }

                                if (reg.HasFormula == RangeHasFormula.True)
                                {
                                    yield return reg;
                                }
                                else
                                {
                                    reg.Dispose(); //Not disposing makes it slow as hell
                                }
                            }
                        }
                    }
                }

                innerStart = 1;
            }
        }

        /// <summary>
        /// Turns sheet coordinates into 1-based array indices, then steps one cell forward so the
        /// given cell is skipped. Example: range B2:D5 searching Down from D3 gives row 3-2+1=2 and
        /// column 4-2+1=3. Column 4 exceeds the 3 columns, so scanning starts at row 3, column 1.
        /// </summary>
        private void TranslateFastFindStartPoint(SearchDirection searchDirection, object[,] formulas, ref int afterRow, ref int afterColumn)
        {
            JetLogger.Instance.Log();

            afterRow = afterRow - this.Row + 1;
            afterColumn = afterColumn - this.Column + 1;

            if (searchDirection == SearchDirection.DownColumns)
            {
                afterColumn++;

                if (afterColumn > formulas.GetLength(1))
                {
                    afterColumn = 1;
                    afterRow++;
                }
            }
            else
            {
                afterRow++;

                if (afterRow > formulas.GetLength(0))
                {
                    afterRow = 1;
                    afterColumn++;
                }
            }
        }

        /// <summary>
        /// Each Find continues after the previous hit. Find discards hits at or before that point,
        /// so Excel's wrap-around ends the loop with null instead of repeating cells.
        /// </summary>
        private IEnumerable<JetRange> FastFindStartsWithFallback(SearchDirection searchDirection, params string[] tags)
        {
            JetLogger.Instance.Log();

            JetRange found = Find(tags, searchDirection, null);

            while (found != null)
            {
                if (found.HasFormula == RangeHasFormula.True)
                {
                    yield return found;
                }

                found = Find(tags, searchDirection, found);
            }
        }

        /// <summary>
        /// Find cells with formulas within the current range, faster than a loop across all the cells in the range. Throws an exception if searchStrings is null or empty.
        /// </summary>
        public IEnumerable<IJetRange> FastFindContains(SearchDirection searchDirection, params string[] searchStrings)
        {
            if (searchStrings == null)
            {
                throw new ArgumentNullException("searchStrings");
            }

            if (searchStrings.Length == 0)
            {
                throw new ArgumentException("You must specify at least one search string.", "searchStrings");
            }

            JetLogger Logger = JetLogger.Instance;
            Logger.Log();

            object[,] formulas = null;
            bool formulasOk = true;

            try
            {
                formulas = this.FormulaList;
            }
            catch (Exception e)
            {
                Logger.Log(e);
                formulasOk = false;
            }

            if (!formulasOk)
            {
                return FastFindContainsFallback(searchDirection, searchStrings);
            }
            else
            {
                return this.FastFindContains(searchDirection, formulas, searchStrings);
            }
        }

        /// <summary>
        /// Case-insensitive substring test in the current culture. The Cells object is released
        /// when enumeration finishes or the enumerator is disposed.
        /// </summary>
        private IEnumerable<JetRange> FastFindContains(SearchDirection searchDirection, object[,] cellFormulas, string[] searchStrings)
        {
            int outerDimension = (searchDirection == SearchDirection.DownColumns) ? 0 : 1;
            int innerDimension = (searchDirection == SearchDirection.DownColumns) ? 1 : 0;

            Excel.Range cells = this.Range.Cells;

            try
            {
                for (int i = 1; i <= cellFormulas.GetLength(outerDimension); i++)
                {
                    for (int j = 1; j <= cellFormulas.GetLength(innerDimension); j++)
                    {
                        int row = (searchDirection == SearchDirection.DownColumns) ? i : j;
                        int column = (searchDirection == SearchDirection.DownColumns) ? j : i;

                        string cellFormula = Convert.ToString(cellFormulas[row, column]);

                        if (!string.IsNullOrEmpty(cellFormula) && cellFormula.StartsWith("="))
                        {
                            foreach (string searchString in searchStrings)
                            {
                                // A cell matching several strings is yielded once per match.
                                if (cellFormula.IndexOf(searchString, StringComparison.CurrentCultureIgnoreCase) >= 0)
                                {
                                    JetRange reg = new JetRange(cells[row, column]);

                                    if (reg.HasFormula == RangeHasFormula.True)
                                    {
                                        yield return reg;
                                    }
                                    else
                                    {
                                        reg.Dispose(); //Not disposing makes it slow as hell
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                Marshal.ReleaseComObject(cells);
            }
        }

        private IEnumerable<JetRange> FastFindContainsFallback(SearchDirection searchDirection, params string[] searchStrings)
        {
            JetLogger.Instance.Log();

            JetRange found = Find(searchStrings, searchDirection, null);

            while (found != null)
            {
                if (found.HasFormula == RangeHasFormula.True)
                {
                    yield return found;
                }

                found = Find(searchStrings, searchDirection, found);
            }
        }

        /// <summary>
        /// Find first cell with an error within the current range.
        /// </summary>
        public IJetRange FindFirstError(IJetWorksheet formulaSheet, params string[] functionNames)
        {
            // Formula cells are searched before constants.
            IJetRange retVal = this.FindFirstError(formulaSheet, Microsoft.Office.Interop.Excel.XlCellType.xlCellTypeFormulas, functionNames);

            if (retVal == null)
            {
                retVal = this.FindFirstError(formulaSheet, Microsoft.Office.Interop.Excel.XlCellType.xlCellTypeConstants, functionNames);
            }

            return retVal;
        }

        /// <summary>
        /// Only #VALUE! counts, and only when the cell's formula calls one of functionNames and
        /// neither its row nor its column is hidden. When formulaSheet is given, the formula is
        /// read from the same address on that sheet instead.
        /// </summary>
        private bool CellContainsError(JetRange cell, JetWorksheet formulaSheet, string[] functionNames)
        {
            object value = cell.Value;

            if (value is int)
            {
                int errorCode = (int)value;

                if (errorCode == (int)Shared.Enums.ExcelErrorCodes.Value)
                {
                    bool formulaContainsFunction = (formulaSheet != null) ?
                        formulaSheet.Cell(cell.Row, cell.Column).CellContainsFormulas(functionNames) : cell.CellContainsFormulas(functionNames);

                    using (JetRange r = cell.EntireRow)
                    using (JetRange c = cell.EntireColumn) {
                        return (formulaContainsFunction && !r.Hidden && !c.Hidden);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// SpecialCells throws COMException when no cell of this type holds an error; that is
        /// treated as no match. Areas are walked row by row, so the first hit is the top-left-most
        /// one in the earliest area.
        /// </summary>
        private JetRange FindFirstError(IJetWorksheet formulaSheet, Excel.XlCellType cellType, string[] functionNames)
        {
            Excel.Range specialCells = null;

            try
            {
                specialCells = Range.SpecialCells(cellType, Excel.XlSpecialCellsValue.xlErrors);

                if (specialCells != null)
                {
                    foreach (Excel.Range range in specialCells.Areas)
                    {
                        Excel.Range rows = range.Rows, columns = range.Columns;

                        try
                        {
                            for (int rowIndex = 1; rowIndex <= rows.Count; rowIndex++)
                            {
                                for (int columnIndex = 1; columnIndex <= columns.Count; columnIndex++)
                                {
                                    JetRange foundRange = new JetRange(range.Cells[rowIndex, columnIndex]);

                                    if (this.CellContainsError(foundRange, (JetWorksheet)formulaSheet, functionNames))
                                    {
                                        return foundRange;
                                    }
                                }
                            }
                        }
                        finally
                        {
                            Marshal.ReleaseComObject(range);
                            Marshal.ReleaseComObject(rows);
                            Marshal.ReleaseComObject(columns);
                        }
                    }
                }
            }
            catch (COMException)
            {
                //It's rare, we know, but if there are no cells in that kind of range
                //that's fine, no errors in that kind of range.
            }
            finally
            {
                if (specialCells != null)
                {
                    Marshal.ReleaseComObject(specialCells);
                }
            }

            return null;
        }

        /// <summary>
        /// If the write fails with an overflow, COM or argument error and the formula is not null,
        /// it is written again behind an apostrophe, e.g. =SUM( becomes '=SUM(, which Excel keeps
        /// as plain text. A failure with a null formula is rethrown, and a failure of the
        /// apostrophe write propagates as is.
        /// </summary>
        private void SetCellFormula(JetRange cell, object formula)
        {
            bool setOk = false;
            Exception exception = null;

            try
            {
                cell.Formula = formula;
                setOk = true;
            }
            catch (OverflowException ex)
            {
                exception = ex;
            }
            catch (COMException ex)
            {
                exception = ex;
            }
            catch (ArgumentException ex)
            {
                exception = ex;
            }
            finally
            {
                if (!setOk && (formula != null))
                {
                    cell.Formula = "'" + formula.ToString();
                }
                else if (exception != null)
                {
                    throw exception;
                }
            }
        }

        /// <summary>
        /// Only a COMException triggers the apostrophe fallback here. A null formula rethrows it.
        /// </summary>
        private void SetCellFormulaLocal(JetRange cell, object formula)
        {
            try
            {
                cell.FormulaLocal = formula;
            }
            catch (COMException)
            {
                if (formula != null)
                {
                    cell.FormulaLocal = "'" + (formula != null ? formula.ToString() : null);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// A missing file is skipped silently and COM errors are ignored. The picture is embedded
        /// rather than linked, placed at the range's top-left and renamed to
        /// TagResources.AutoPicture.
        /// </summary>
        public void InsertAutoPicture(PictureInfo pictureInfo)
        {
            if (!File.Exists(pictureInfo.FilePath))
            {
                return;
            }

            Excel.Worksheet sheet = (Excel.Worksheet)Range.Worksheet;

            try
            {
                Excel.Shapes shapes = sheet.Shapes;
                Excel.Shape shape = null;
                Excel.Pictures pictures = ((Excel._Worksheet)sheet).Pictures();
                Excel.Picture picture = null;

                try
                {
                    shape = shapes.AddPicture(pictureInfo.FilePath, MsoCore.MsoTriState.msoFalse, MsoCore.MsoTriState.msoTrue, Range.Left, Range.Top, pictureInfo.Width, pictureInfo.Height);
                    picture = pictures.Item(shape.Name);
                    picture.Name = TagResources.AutoPicture;
                }
                finally
                {
                    Marshal.ReleaseComObject(shapes);
                    Marshal.ReleaseComObject(pictures);
                    if (shape != null)
                    {
                        Marshal.ReleaseComObject(shape);
                    }
                    if (picture != null)
                    {
                        Marshal.ReleaseComObject(picture);
                    }

                }
            }
            catch (COMException)
            {
                // ignore
            }
            finally
            {
                Marshal.ReleaseComObject(sheet);
            }
        }

        public void InsertDown()
        {
            Range.Insert(Excel.XlInsertShiftDirection.xlShiftDown);
        }

        public void InsertRight()
        {
            Range.Insert(Excel.XlInsertShiftDirection.xlShiftToRight);
        }

        public void InsertTagValue(int index, string tag, string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (value == string.Empty)
            {
                throw new ArgumentException("The value to insert cannot be null or empty.", "value");
            }

            this.Formula = JetTags.InsertTagValue(this.FormulaString, index, tag, value);
        }

        /// <summary>
        /// Offsets from this range's top-left cell and always returns one cell, whatever the size
        /// of this range.
        /// </summary>
        public JetRange Offset(int row, int column)
        {
            using (JetWorksheet worksheet = (JetWorksheet)this.Parent)
            {
                return worksheet.Cell(Row + row, Column + column);
            }
        }

        public IJetRange ReplicationOffset(int row, int column)
        {
            return Offset(row, column);
        }

        /// <summary>
        /// Replaces the cell with a string formula holding its own local formula text. The
        /// 255-character limit is checked on the text before quoting.
        /// </summary>
        public void QuoteFormulaLocal()
        {
            try
            {
                string formula = this.FormulaLocalString;

                if (formula.Length > MaxTextValueLength)
                {
                    throw new BelroTiaException(StringResources.FormulaCannotBeQuotedMessage);
                }

                this.Formula = "=" + formula.Quote();
            }
            catch (COMException ex)
            {
                throw new BelroTiaException(ex.Message);
            }
        }

        /// <summary>
        /// Wraps the formula in the Local tag function and stores that as quoted text. The length
        /// limit applies to the wrapped text.
        /// </summary>
        public void QuoteFormulaGlobal()
        {
            string sourceFormula = this.FormulaString;
            
            if (sourceFormula.StartsWith("="))
            {
                sourceFormula = sourceFormula.Substring(1);
            }
            
            string targetFormula = "=" + TagResources.Local + "(" + sourceFormula + ")";

            if (targetFormula.Length > MaxTextValueLength)
            {
                throw new BelroTiaException(StringResources.FormulaCannotBeQuotedMessage);
            }

            try
            {
                this.Formula = "=" + targetFormula.Quote();
            }
            catch (COMException ex)
            {
                throw new BelroTiaException(ex.Message);
            }
        }

        public bool RemoveTag(string tag)
        {
            return RemoveTag(tag, false);
        }

        /// <summary>
        /// A change is detected by comparing lengths only, and the formula is written only then.
        /// </summary>
        public bool RemoveTag(string tag, bool conditional)
        {
            int length = this.FormulaString.Length;
            string formula = JetTags.RemoveTag(this.FormulaString, tag, conditional);
            bool changed = (formula.Length != length);

            if (changed)
            {
                Formula = formula;
            }

            return changed;
        }

        /// <summary>
        /// ExtractTag returns the formula with a {0} placeholder where the tag was and fills tag
        /// and values. Example: tag X with values a,b,c and index 1 returns b and writes X=a,c.
        /// With no values left, the bare tag is written. An index outside the values throws.
        /// </summary>
        public string RemoveTagValue(int index, string tag)
        {
            List<string> values = new List<string>();
            string formula = JetTags.ExtractTag(this.FormulaString, ref tag, ref values);

            string retVal = values[index];

            values.RemoveAt(index);

            if (values.Count > 0)
            {
                tag = tag + "=" + values.Join(",");
            }

            this.Formula = string.Format(formula, tag);

            return retVal;
        }

        /// <summary>
        /// Partial match, ignoring case.
        /// </summary>
        public void ReplaceAll(string toReplace, string replacement)
        {
            if (string.IsNullOrEmpty(toReplace))
            {
                throw new ArgumentNullException("toReplace");
            }

            if (replacement == null)
            {
                throw new ArgumentNullException("replacement");
            }

            this.Range.Replace(toReplace, replacement, Excel.XlLookAt.xlPart, Type.Missing, false, Type.Missing, false, false);
        }

        public void SetBorder(BorderIndex border, BorderStyle style)
        {
            Excel.Borders borders = this.Range.Borders;
            Excel.Border bord = borders[(Excel.XlBordersIndex)border];

            try
            {
                bord.LineStyle = (Excel.XlLineStyle)style;
            }
            finally
            {
                Marshal.ReleaseComObject(borders);
                Marshal.ReleaseComObject(bord);
            }
        }

        public void SetBorder(BorderIndex border, BorderStyle style, BorderWeight weight)
        {
            Excel.Borders borders = this.Range.Borders;
            Excel.Border bord = borders[(Excel.XlBordersIndex)border];

            try
            {
                bord.LineStyle = (Excel.XlLineStyle)style;
                bord.Weight = (Excel.XlBorderWeight)weight;
            }
            finally
            {
                Marshal.ReleaseComObject(borders);
                Marshal.ReleaseComObject(bord);
            }
        }

        public void SetBorder(BorderIndex border, BorderStyle style, BorderWeight weight, Color color)
        {
            Excel.Borders borders = this.Range.Borders;
            Excel.Border bord = borders[(Excel.XlBordersIndex)border];

            try
            {
                bord.LineStyle = (Excel.XlLineStyle)style;
                bord.Weight = (Excel.XlBorderWeight)weight;
                bord.Color = color.ToDouble();
            }
            finally
            {
                Marshal.ReleaseComObject(borders);
                Marshal.ReleaseComObject(bord);
            }
        }

        /// <summary>
        /// Lazy: Borders is released when enumeration ends. Only borders with a line style are
        /// yielded, diagonals first, then bottom, left, right and top.
        /// </summary>
        public IEnumerable<BorderInfo> GetBorders()
        {
            Excel.Borders borders = this.Range.Borders;

            try
            {
                BorderInfo info;

                if (TryGetBorder(borders, Excel.XlBordersIndex.xlDiagonalDown, out info))
                {
                    yield return info;
                }

                if (TryGetBorder(borders, Excel.XlBordersIndex.xlDiagonalUp, out info))
                {
                    yield return info;
                }

                if (TryGetBorder(borders, Excel.XlBordersIndex.xlEdgeBottom, out info))
                {
                    yield return info;
                }

                if (TryGetBorder(borders, Excel.XlBordersIndex.xlEdgeLeft, out info))
                {
                    yield return info;
                }

                if (TryGetBorder(borders, Excel.XlBordersIndex.xlEdgeRight, out info))
                {
                    yield return info;
                }

                if (TryGetBorder(borders, Excel.XlBordersIndex.xlEdgeTop, out info))
                {
                    yield return info;
                }
            }
            finally
            {
                if (borders != null)
                {
                    Marshal.ReleaseComObject(borders);
                }
            }
        }

        private bool TryGetBorder(Excel.Borders borders, Excel.XlBordersIndex index, out BorderInfo info)
        {
            Excel.Border border = null;

            try
            {
                border = borders[index];

                if ((Excel.XlLineStyle)border.LineStyle != Excel.XlLineStyle.xlLineStyleNone)
                {
                    BorderInfo borderInfo = new BorderInfo();
                    borderInfo.Index = (BorderIndex)index;
                    borderInfo.Style = (BorderStyle)border.LineStyle;
                    borderInfo.Weight = (BorderWeight)border.Weight;
                    borderInfo.Color = ColorExtensions.FromDouble(border.Color);

                    info = borderInfo;
                    return true;
                }

                info = null;
                return false;
            }
            finally
            {
                if (border != null)
                {
                    Marshal.ReleaseComObject(border);
                }
            }
        }

        /// <summary>
        /// Both bounds are inclusive: 1.0 and 409.55 are accepted.
        /// </summary>
        public void SetFontSize(double fontSize)
        {
            if (fontSize < MinFontSize || fontSize > MaxFontSize)
            {
                throw new BelroTiaException(
                    string.Format(StringResources.InvalidFontSizeMessage, fontSize, MinFontSize, MaxFontSize));
            }

            this.Range.Font.Size = fontSize;
        }

        /// <summary>
        /// Writes the whole matrix in one call. Overflow, COM, out-of-memory and argument errors
        /// are logged and give false. Success is withdrawn whenever the sheet holds any pivot
        /// table, even if the write worked, so that the fallback (when allowed) goes cell by cell
        /// and skips pivot-table cells. For exception types not caught here, the fallback in
        /// finally still runs before the exception reaches the caller.
        /// </summary>
        public bool TrySetFormulaList(object[,] formulas, bool useLocal, bool useFallback)
        {
            JetLogger.Instance.Log();
            bool specifiedSuccess = false;

            if (formulas == null)
            {
                throw new ArgumentNullException("formulas");
            }

            try
            {
                if (useLocal)
                {
                    FormulaLocal = formulas;
                }
                else
                {
                    Formula = formulas;
                }

                specifiedSuccess = true;

                using (IJetWorksheet worksheet = this.Parent)
                {
                    if (worksheet.GetPivotTableRanges().Length > 0)
                    {
                        specifiedSuccess = false;
                    }
                }
            }
            catch (OverflowException e)
            {
                JetLogger.Instance.Log(e);
            }
            catch (COMException e)
            {
                JetLogger.Instance.Log(e);
            }
            catch (OutOfMemoryException e)
            {
                JetLogger.Instance.Log(e);
            }
            catch (ArgumentException e)
            {
                JetLogger.Instance.Log(e);
            }
            finally
            {
                if (!specifiedSuccess && useFallback)
                {
#if EXCEL_ADDIN_TELEMETRY // Built once the add-in's telemetry manager (Common.ExcelAddInTelemetryManager with RunId) exists.
                    Common.ExcelAddInTelemetryManager.Instance.RecordException(
                        "TrySetFormulaListFallback",
                        Common.ExcelAddInTelemetryManager.Instance.RunId,
                        true);
#endif

                    // With fallback allowed, a failure first rewrites dates before 1900 as text
                    // and retries the bulk write. The retry ends in the cell-by-cell fallback,
                    // because the second pass finds no such dates left.
                    specifiedSuccess = this.TryConvertInvalidDates(formulas) ? TrySetFormulaList(formulas, useLocal, useFallback: true) : TrySetFormulaListFallback(formulas, useLocal);
                }
            }

            return specifiedSuccess;
        }

        /// <summary>
        /// Excel's 1900 date system has no serial for earlier dates. Such DateTime values are
        /// replaced in the caller's matrix, in place, by text: the date-only form when the time is
        /// midnight, the date-time form otherwise. Returns whether anything was replaced.
        /// </summary>
        private bool TryConvertInvalidDates(object[,] formulas)
        {
            JetLogger.Instance.Log();
            bool retVal = false;

            for (int i = formulas.GetLowerBound(0); i <= formulas.GetUpperBound(0); i++)
            {
                for (int j = formulas.GetLowerBound(1); j <= formulas.GetUpperBound(1); j++)
                {
                    var val = formulas[i, j];
                    if (val is DateTime)
                    { 
                        var date = (DateTime)val;
                        if (date.Year < 1900)
                        {
                            retVal = true;

                            string dateAsString = (date.Hour == 0) && (date.Minute == 0) && (date.Second == 0) ?
                                DateUtility.DateToString(date, null) : DateUtility.DateTimeToString(date, null);

                            formulas[i, j] = dateAsString;
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Attempts write the formulas in this range. If any cell throws an exception, the formula is assigned as value.
        /// </summary>
        /// <param name="formulas">Matrix of formulas to write into this range. Must have the same dimensions.</param>
        /// <param name="useLocal">See <see cref="FormulaLocalList" />.</param>
        /// <returns>true if the process finished without throwing any exceptions.</returns>
        public bool TrySetFormulaListFallback(object[,] formulas, bool useLocal)
        {
            JetLogger.Instance.Log();

            if (formulas == null)
            {
                throw new ArgumentNullException("formulas");
            }

            try
            {
                using (IJetWorksheet worksheet = this.Parent)
                {
                    // Saving the current formulas allows for performance increase when checking.
                    object[,] currentFormulas = useLocal ? this.FormulaLocalList : this.FormulaList;
                    IJetRange[] pivotTableRanges = worksheet.GetPivotTableRanges();
                    int rowDiff = 1 - formulas.GetLowerBound(0);
                    int columnDiff = 1 - formulas.GetLowerBound(1);

                    for (int i = formulas.GetLowerBound(0); i <= formulas.GetUpperBound(0); i++)
                    {
                        for (int j = formulas.GetLowerBound(1); j <= formulas.GetUpperBound(1); j++)
                        {
                            // Comparing against the snapshot read above saves a COM write for each
                            // unchanged cell. A null entry never compares equal, so it is always
                            // written.
                            bool currentEqualsSpecified = ((formulas[i, j] != null) && (formulas[i, j].Equals(currentFormulas[i + rowDiff, j + columnDiff])));

                            if (!currentEqualsSpecified)
                            {
                                JetRange cell = new JetRange(this.Range.Cells[i + rowDiff, j + columnDiff]);

                                // Cells overlapping any pivot table on the sheet are left
                                // untouched.
                                if ((pivotTableRanges.Length == 0) || (!cell.IntersectsAnyRange(pivotTableRanges)))
                                {
                                    if (useLocal)
                                    {
                                        SetCellFormulaLocal(cell, formulas[i, j]);
                                    }
                                    else
                                    {
                                        SetCellFormula(cell, formulas[i, j]);
                                    }
                                }
                            }
                        }
                    }
                }

                return true;
            }
            catch (OverflowException e)
            {
                JetLogger.Instance.Log(e);
                return false;
            }
            catch (COMException e)
            {
                JetLogger.Instance.Log(e);
                return false;
            }
            catch (OutOfMemoryException e)
            {
                JetLogger.Instance.Log(e);
                return false;
            }
        }

        /// <summary>
        /// COM failures are ignored.
        /// </summary>
        public void Unlock()
        {
            try
            {
                this.Range.Locked = false;
            }
            catch (COMException)
            {
            }
        }

        /// <summary>
        /// Reverses the quoting done above. Text starting with ="= loses its leading '=' before
        /// Unquote. If the Local tag was present and removed, the rest is written as a global
        /// formula, otherwise as a local one.
        /// </summary>
        public void UnquoteFormula()
        {
            string currentFormula = this.FormulaLocalString;
            
            if (currentFormula.StartsWith("=\"="))
            {
                currentFormula = currentFormula.Substring(1);
            }
            
            currentFormula = currentFormula.Unquote();
            
            try
            {
                if (JetFunction.RemoveLocalTag(ref currentFormula))
                {
                    this.Formula = currentFormula;
                }
                else
                {
                    this.FormulaLocal = currentFormula;
                }
            }
            catch (COMException ex)
            {
                throw new BelroTiaException(ex.Message);
            }
        }

        /// <summary>
        /// Accepts 0 to 15 inclusive.
        /// </summary>
        public void SetIndentLevel(int level)
        {
            if ((level < 0) || (level > 15))
            {
                throw new ArgumentOutOfRangeException("level");
            }

            Range.IndentLevel = level;
        }

        public double Left
        {
            get
            {
                return Range.Left;
            }
        }

        public bool IsMergedCell
        {
            get { return Range.MergeCells; }
        }

        public int MergeAreaTop
        {
            get { 
                Excel.Range mergeArea = Range.MergeArea;
                try
                {
                    return Convert.ToInt32(mergeArea.Top);
                }
                finally
                {
                    Marshal.ReleaseComObject(mergeArea);
                }
            }
        }

        public int MergeAreaWidth
        {
            get
            {
                Excel.Range mergeArea = Range.MergeArea;
                try
                {
                    return Convert.ToInt32(mergeArea.Width);
                }
                finally
                {
                    Marshal.ReleaseComObject(mergeArea);
                }
            }
        }

        public int MergeAreaHeight
        {
            get
            {
                Excel.Range mergeArea = Range.MergeArea;
                try
                {
                    return Convert.ToInt32(mergeArea.Height);
                }
                finally
                {
                    Marshal.ReleaseComObject(mergeArea);
                }
            }
        }

        public IJetRange MergeArea
        {
            get { return new JetRange(Range.MergeArea); }
        }

        /// <summary>
        /// Mixed number formats come back as an empty string.
        /// </summary>
        public string NumberFormat
        {
            get
            {
                return (Range.NumberFormat is DBNull) ? string.Empty : Convert.ToString(Range.NumberFormat);
            }
            set
            {
                Range.NumberFormat = value;
            }
        }

        public IEnumerable<JetRange> Cells
        {
            get
            {
                Excel.Range range = Range.Cells;

                try
                {
                    foreach (Excel.Range c in range)
                    {
                        yield return new JetRange(c);
                    }
                }
                finally
                {
                    Marshal.ReleaseComObject(range);
                }
            }
        }

        public IEnumerable<IJetRange> ReplicationCells
        {
            get
            {
                Excel.Range range = Range.Cells;

                try
                {
                    foreach (Excel.Range c in range)
                    {
                        yield return new JetRange(c);
                    }
                }
                finally
                {
                    Marshal.ReleaseComObject(range);
                }
            }
        }

        /// <summary>
        /// Results for A1: Relative gives A1, RowAbsolute gives A$1, ColumnAbsolute gives $A1,
        /// Absolute gives $A$1.
        /// </summary>
        public string GetAddress(AddressMode addressMode = AddressMode.Absolute, bool external = false)
        {
            string address;

            switch (addressMode)
            {
                case AddressMode.Relative:
                    address = Range.get_Address(false, false, Excel.XlReferenceStyle.xlA1, external);
                    break;
                case AddressMode.RowAbsolute:
                    address = Range.get_Address(true, false, Excel.XlReferenceStyle.xlA1, external);
                    break;
                case AddressMode.ColumnAbsolute:
                    address = Range.get_Address(false, true, Excel.XlReferenceStyle.xlA1, external);
                    break;
                case AddressMode.Absolute:
                    address = Range.get_Address(true, true, Excel.XlReferenceStyle.xlA1, external);
                    break;
                default:
                    address = Range.get_Address(false, false, Excel.XlReferenceStyle.xlA1, external);
                    break;
            }

            // Strips the workbook part, e.g. [Book1.xlsx]Sheet1!$A$1 becomes Sheet1!$A$1.
            if (external)
            {
                address = Regex.Replace(address, @"\[.+?\]", string.Empty); // Excel is adding [book]sheet!$ to the address if it's external
            }

            return address;
        }

        public void SetNumberFormat(NumberFormats format)
        {
            Range.NumberFormat = ExcelReference.GetExcelNumberFormat(format);
        }

        public double FontSize
        {
            get
            {
                return Range.Font.Size;
            }
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the Range once, logging any failure. Range is then null, so any later member
        /// access fails.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!this.Disposed)
            {
                try
                {
                    Marshal.ReleaseComObject(this.Range);
                }
                catch (Exception e) {
                    JetLogger.Instance.Log(e);
                }

                this.Range = null;

                this.Disposed = true;
            }
        }

        ~JetRange()
        {
            Dispose(false);
        }

        #endregion
    }
}
