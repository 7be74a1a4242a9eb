// Stand-in for Excel's Range object (part of the Excel interop stand-in): one or more rectangles of an
// in-memory sheet. Values and formulas are read and written as Excel does: one cell gives a scalar,
// several a 1-based two-dimensional array.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    internal enum RangeKind
    {
        Cells,
        Rows,
        Columns
    }

    internal class RangeClass : Range, Font, Interior, Borders, FormatConditions
    {
        private const int ColumnWidth = 48;
        private const int RowHeight = 15;
        private const long MaxArrayCells = 5000000;

        public RangeClass(WorksheetClass sheet, IEnumerable<Area> areas, RangeKind kind = RangeKind.Cells)
        {
            Sheet = sheet;
            AreaList = areas.ToList();
            Kind = kind;
        }

        public WorksheetClass Sheet { get; }
        public List<Area> AreaList { get; }
        public RangeKind Kind { get; }
        private Area First => AreaList[0];

        public Application Application => Sheet.Book.App;
        public object Parent => Sheet;
        public Worksheet Worksheet => Sheet;

        /// <summary>
        /// Relative to the top-left cell and allowed outside the range; without a column index,
        /// the n-th row, column or cell (row by row).
        /// </summary>
        public Range this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int index = Convert.ToInt32(RowIndex);
                if (ColumnIndex != null && ColumnIndex != Type.Missing)
                {
                    return Cell(First.R1 + index - 1, First.C1 + Convert.ToInt32(ColumnIndex) - 1);
                }
                switch (Kind)
                {
                    case RangeKind.Rows:
                        return new RangeClass(Sheet, new[] { new Area(First.R1 + index - 1, First.C1, First.R1 + index - 1, First.C2) });
                    case RangeKind.Columns:
                        return new RangeClass(Sheet, new[] { new Area(First.R1, First.C1 + index - 1, First.R2, First.C1 + index - 1) });
                    default:
                        return Cell(First.R1 + (index - 1) / First.Columns, First.C1 + (index - 1) % First.Columns);
                }
            }
        }

        private RangeClass Cell(int row, int column)
        {
            if (row < 1 || column < 1 || row > Area.MaxRow || column > Area.MaxColumn)
            {
                throw A1.Error();
            }
            return new RangeClass(Sheet, new[] { Area.Cell(row, column) });
        }

        public Range Cells => new RangeClass(Sheet, AreaList);
        public Range Rows => new RangeClass(Sheet, AreaList, RangeKind.Rows);
        public Range Columns => new RangeClass(Sheet, AreaList, RangeKind.Columns);
        public Range EntireRow => new RangeClass(Sheet, AreaList.Select(a => new Area(a.R1, 1, a.R2, Area.MaxColumn)), RangeKind.Rows);
        public Range EntireColumn => new RangeClass(Sheet, AreaList.Select(a => new Area(1, a.C1, Area.MaxRow, a.C2)), RangeKind.Columns);
        public Areas Areas => new AreasClass(this);
        public int Row => First.R1;
        public int Column => First.C1;

        /// <summary>
        /// Cells, rows or columns, as the range was taken; past int cells Excel fails, as here.
        /// </summary>
        public int Count
        {
            get
            {
                long count = Kind == RangeKind.Rows ? AreaList.Sum(a => (long)a.Rows)
                    : Kind == RangeKind.Columns ? AreaList.Sum(a => (long)a.Columns)
                    : AreaList.Sum(a => a.Cells);
                return count > int.MaxValue ? throw A1.Error() : (int)count;
            }
        }

        private IEnumerable<KeyValuePair<int, int>> AllCells()
        {
            foreach (Area a in AreaList)
            {
                for (int r = a.R1; r <= a.R2; r++)
                {
                    for (int c = a.C1; c <= a.C2; c++)
                    {
                        yield return new KeyValuePair<int, int>(r, c);
                    }
                }
            }
        }

        /// <summary>
        /// Only cells that hold something, which keeps whole rows and columns cheap.
        /// </summary>
        private List<KeyValuePair<long, CellData>> StoredCells()
        {
            return Sheet.CellMap.Where(c => AreaList.Any(a => a.Contains(WorksheetClass.RowOf(c.Key), WorksheetClass.ColumnOf(c.Key)))).ToList();
        }

        private object Read(Func<CellData, object> read)
        {
            if (First.Cells == 1)
            {
                return read(Sheet.GetCell(First.R1, First.C1));
            }
            if (First.Cells > MaxArrayCells)
            {
                throw new OutOfMemoryException();
            }
            var result = (object[,])Array.CreateInstance(typeof(object), new[] { First.Rows, First.Columns }, new[] { 1, 1 });
            for (int r = 1; r <= First.Rows; r++)
            {
                for (int c = 1; c <= First.Columns; c++)
                {
                    result[r, c] = read(Sheet.GetCell(First.R1 + r - 1, First.C1 + c - 1));
                }
            }
            return result;
        }

        /// <summary>
        /// An array fills the range from its top-left (a 1x1 array fills all of it); a scalar goes
        /// into every cell.
        /// </summary>
        private void Write(object value, Action<CellData, object> write)
        {
            if (value is Array array && array.Rank == 2)
            {
                int rows = array.GetLength(0), columns = array.GetLength(1);
                bool single = rows == 1 && columns == 1;
                for (int r = 0; r < (single ? First.Rows : Math.Min(rows, First.Rows)); r++)
                {
                    for (int c = 0; c < (single ? First.Columns : Math.Min(columns, First.Columns)); c++)
                    {
                        write(Sheet.EnsureCell(First.R1 + r, First.C1 + c), array.GetValue(array.GetLowerBound(0) + (single ? 0 : r), array.GetLowerBound(1) + (single ? 0 : c)));
                    }
                }
            }
            else if (value is Array row && row.Rank == 1)
            {
                for (int c = 0; c < Math.Min(row.Length, First.Columns); c++)
                {
                    write(Sheet.EnsureCell(First.R1, First.C1 + c), row.GetValue(row.GetLowerBound(0) + c));
                }
            }
            else
            {
                if (AreaList.Sum(a => a.Cells) > MaxArrayCells)
                {
                    throw new OutOfMemoryException();
                }
                foreach (var cell in AllCells())
                {
                    write(Sheet.EnsureCell(cell.Key, cell.Value), value);
                }
            }
            Sheet.Book.Saved = false;
            Sheet.Book.App.Raise(ApplicationClass.SheetChangeId, Sheet, this);
        }

        /// <summary>
        /// As Excel takes input: "=..." is a formula, a leading apostrophe keeps text as text,
        /// number and TRUE/FALSE text becomes a number or logical.
        /// </summary>
        internal static void SetContent(CellData cell, object value)
        {
            cell.Formula = null;
            cell.Value = null;
            switch (value)
            {
                case null:
                case DBNull _:
                    return;
                case string text when text.Length == 0:
                    return;
                case string text when text.Length > 1 && text[0] == '=':
                    cell.Formula = text;
                    object literal = WorksheetClass.EvaluateConstant(text.Substring(1).Trim());
                    cell.Value = literal is int ? null : literal;
                    return;
                case string text when text[0] == '\'':
                    cell.Value = text.Substring(1);
                    return;
                case string text:
                    cell.Value = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? number
                        : bool.TryParse(text, out bool logical) ? (object)logical : text;
                    return;
                case DateTime date:
                    cell.Value = date.Year < 1900 ? throw A1.Error() : (object)date;
                    return;
                case bool flag:
                    cell.Value = flag;
                    return;
                case int error when error < -2146826200 && error >= -2146826288:
                    cell.Value = error;
                    return;
                default:
                    cell.Value = value is IConvertible && !(value is char) ? Convert.ToDouble(value, CultureInfo.InvariantCulture) : (object)Convert.ToString(value, CultureInfo.InvariantCulture);
                    return;
            }
        }

        internal static string FormulaOf(CellData cell)
        {
            if (cell == null || cell.IsEmpty)
            {
                return string.Empty;
            }
            if (cell.Formula != null)
            {
                return cell.Formula;
            }
            return cell.Value is DateTime date ? date.ToOADate().ToString(CultureInfo.InvariantCulture) : Display(cell.Value);
        }

        internal static string Display(object value)
        {
            switch (value)
            {
                case null: return string.Empty;
                case bool flag: return flag ? "TRUE" : "FALSE";
                case double number: return number.ToString("R", CultureInfo.InvariantCulture);
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        public object Value
        {
            get => Read(c => c?.Value);
            set => Write(value, SetContent);
        }

        public object Value2
        {
            get => Read(c => c?.Value is DateTime date ? date.ToOADate() : c?.Value);
            set => Write(value, SetContent);
        }

        public object Formula
        {
            get => Read(FormulaOf);
            set => Write(value, SetContent);
        }

        public object FormulaLocal
        {
            get => Formula;
            set => Formula = value;
        }

        public object Formula2
        {
            get => Formula;
            set => Formula = value;
        }

        public object Formula2Local
        {
            get => Formula;
            set => Formula = value;
        }

        public string Text => Display(Sheet.GetCell(First.R1, First.C1)?.Value);

        /// <summary>
        /// True or false when all cells agree, null when only some hold formulas.
        /// </summary>
        public object HasFormula
        {
            get
            {
                long formulas = StoredCells().Count(c => c.Value.Formula != null);
                return formulas == 0 ? false : formulas == AreaList.Sum(a => a.Cells) ? (object)true : null;
            }
        }

        /// <summary>
        /// Only whole rows or whole columns can be hidden, as in Excel.
        /// </summary>
        public object Hidden
        {
            get
            {
                if (AreaList.All(a => a.EntireRows))
                {
                    return AreaList.All(a => Enumerable.Range(a.R1, a.Rows).All(Sheet.HiddenRows.Contains));
                }
                if (AreaList.All(a => a.EntireColumns))
                {
                    return AreaList.All(a => Enumerable.Range(a.C1, a.Columns).All(Sheet.HiddenColumns.Contains));
                }
                throw A1.Error("Unable to get the Hidden property of the Range class");
            }
            set
            {
                bool hide = Convert.ToBoolean(value);
                foreach (Area a in AreaList)
                {
                    var set = a.EntireRows ? Sheet.HiddenRows : a.EntireColumns ? Sheet.HiddenColumns : throw A1.Error("Unable to set the Hidden property of the Range class");
                    foreach (int i in a.EntireRows ? Enumerable.Range(a.R1, a.Rows) : Enumerable.Range(a.C1, a.Columns))
                    {
                        if (hide)
                        {
                            set.Add(i);
                        }
                        else
                        {
                            set.Remove(i);
                        }
                    }
                }
            }
        }

        private object ReadFormat(Func<CellData, object> read)
        {
            var values = AllCells().Take(100000).Select(c => read(Sheet.GetCell(c.Key, c.Value) ?? new CellData())).Distinct().ToList();
            return values.Count == 1 ? values[0] : DBNull.Value;
        }

        private void WriteFormat(Action<CellData> write)
        {
            foreach (var cell in AllCells())
            {
                write(Sheet.EnsureCell(cell.Key, cell.Value));
            }
        }

        public object NumberFormat
        {
            get => ReadFormat(c => c.NumberFormat);
            set => WriteFormat(c => c.NumberFormat = value);
        }

        public object Locked
        {
            get => ReadFormat(c => c.Locked);
            set => WriteFormat(c => c.Locked = Convert.ToBoolean(value));
        }

        public object HorizontalAlignment
        {
            get => ReadFormat(c => c.HorizontalAlignment);
            set => WriteFormat(c => c.HorizontalAlignment = Convert.ToInt32(value));
        }

        public object IndentLevel
        {
            get => ReadFormat(c => c.IndentLevel);
            set => WriteFormat(c => c.IndentLevel = Convert.ToInt32(value));
        }

        public double OutlineLevel
        {
            get => Sheet.OutlineLevels.TryGetValue(First.R1, out double level) ? level : 1;
            set
            {
                foreach (int r in Enumerable.Range(First.R1, First.Rows))
                {
                    Sheet.OutlineLevels[r] = value;
                }
            }
        }

        public int PageBreak
        {
            get => Sheet.PageBreaks.Contains(First.R1) ? (int)XlPageBreak.xlPageBreakManual : (int)XlPageBreak.xlPageBreakNone;
            set
            {
                if (value == (int)XlPageBreak.xlPageBreakManual)
                {
                    Sheet.PageBreaks.Add(First.R1);
                }
                else
                {
                    Sheet.PageBreaks.Remove(First.R1);
                }
            }
        }

        public bool MergeCells => Sheet.Merged.Any(m => m.Contains(First.R1, First.C1));

        public Range MergeArea => new RangeClass(Sheet, new[] { Sheet.Merged.FirstOrDefault(m => m.Contains(First.R1, First.C1)) is Area m && m.Cells > 0 ? m : Area.Cell(First.R1, First.C1) });

        public int Left => (First.C1 - 1) * ColumnWidth;
        public int Top => (First.R1 - 1) * RowHeight;
        public int Width => First.Columns * ColumnWidth;
        public int Height => First.Rows * RowHeight;

        public Font Font => this;
        public Interior Interior => this;
        public Borders Borders => this;
        public FormatConditions FormatConditions => this;

        private T FirstFormat<T>(Func<CellData, T> read) => read(Sheet.GetCell(First.R1, First.C1) ?? new CellData());

        double Font.Color { get => FirstFormat(c => c.FontColor); set => WriteFormat(c => c.FontColor = value); }
        bool Font.Bold { get => FirstFormat(c => c.Bold); set => WriteFormat(c => c.Bold = value); }
        bool Font.Italic { get => FirstFormat(c => c.Italic); set => WriteFormat(c => c.Italic = value); }
        double Font.Size { get => FirstFormat(c => c.FontSize); set => WriteFormat(c => c.FontSize = value); }
        double Interior.Color { get => FirstFormat(c => c.InteriorColor); set => WriteFormat(c => c.InteriorColor = value); }

        Border Borders.this[XlBordersIndex Index] => new BorderClass(this, Index);

        internal object[] BorderOf(XlBordersIndex index) => FirstFormat(c => c.Borders.TryGetValue(index, out object[] b) ? b : new object[] { (int)XlLineStyle.xlLineStyleNone, (int)XlBorderWeight.xlThin, 0d });

        internal void SetBorder(XlBordersIndex index, int part, object value)
        {
            WriteFormat(c =>
            {
                if (!c.Borders.TryGetValue(index, out object[] b))
                {
                    c.Borders[index] = b = new object[] { (int)XlLineStyle.xlLineStyleNone, (int)XlBorderWeight.xlThin, 0d };
                }
                b[part] = value;
            });
        }

        // No conditional formats are kept in memory.
        int FormatConditions.Count => 0;

        void FormatConditions.Delete()
        {
        }

        public Range DirectPrecedents
        {
            get
            {
                var areas = Precedents().ToList();
                return areas.Count > 0 ? new RangeClass(Sheet, areas) : throw A1.Error("No cells were found.");
            }
        }

        public Range DirectDependents
        {
            get
            {
                var areas = Dependents().ToList();
                return areas.Count > 0 ? new RangeClass(Sheet, areas) : throw A1.Error("No cells were found.");
            }
        }

        private IEnumerable<Area> Precedents()
        {
            var formula = Sheet.GetCell(First.R1, First.C1)?.Formula;
            foreach (var reference in A1.References(formula))
            {
                if ((reference.Key == null || string.Equals(reference.Key, Sheet.SheetName, StringComparison.OrdinalIgnoreCase)) && A1.TryParse(reference.Value.Replace("$", string.Empty), out List<Area> areas))
                {
                    foreach (Area area in areas)
                    {
                        yield return area;
                    }
                }
            }
        }

        private IEnumerable<Area> Dependents()
        {
            foreach (var cell in Sheet.CellMap.Where(c => c.Value.Formula != null).OrderBy(c => c.Key))
            {
                var dependent = new RangeClass(Sheet, new[] { Area.Cell(WorksheetClass.RowOf(cell.Key), WorksheetClass.ColumnOf(cell.Key)) });
                if (dependent.Precedents().Any(p => p.Intersects(First)))
                {
                    yield return dependent.First;
                }
            }
        }

        public string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null)
        {
            bool rowAbsolute = !(RowAbsolute is bool r) || r;
            bool columnAbsolute = !(ColumnAbsolute is bool c) || c;
            string address = string.Join(",", AreaList.Select(a => A1.Format(a, rowAbsolute, columnAbsolute)));
            if (External is bool external && external)
            {
                string sheet = "[" + Sheet.Book.Name + "]" + Sheet.SheetName;
                address = A1.QuoteSheet(sheet).Length > sheet.Length || sheet.Contains(" ") ? "'" + sheet.Replace("'", "''") + "'!" + address : sheet + "!" + address;
            }
            return address;
        }

        public Range Offset(object RowOffset = null, object ColumnOffset = null)
        {
            int dr = RowOffset is null || RowOffset == Type.Missing ? 0 : Convert.ToInt32(RowOffset);
            int dc = ColumnOffset is null || ColumnOffset == Type.Missing ? 0 : Convert.ToInt32(ColumnOffset);
            if (First.R1 + dr < 1 || First.C1 + dc < 1 || First.R2 + dr > Area.MaxRow || First.C2 + dc > Area.MaxColumn)
            {
                throw A1.Error();
            }
            return new RangeClass(Sheet, new[] { new Area(First.R1 + dr, First.C1 + dc, First.R2 + dr, First.C2 + dc) });
        }

        public Range Resize(object RowSize = null, object ColumnSize = null)
        {
            int rows = RowSize is null || RowSize == Type.Missing ? First.Rows : Convert.ToInt32(RowSize);
            int columns = ColumnSize is null || ColumnSize == Type.Missing ? First.Columns : Convert.ToInt32(ColumnSize);
            return new RangeClass(Sheet, new[] { new Area(First.R1, First.C1, First.R1 + rows - 1, First.C1 + columns - 1) });
        }

        /// <summary>
        /// The next cell after After (or after the last cell) whose formula or value holds What,
        /// by rows or by columns, wrapping round; null when none does.
        /// </summary>
        public Range Find(object What, object After = null, object LookIn = null, object LookAt = null, object SearchOrder = null, XlSearchDirection SearchDirection = XlSearchDirection.xlNext, object MatchCase = null, object MatchByte = null, object SearchFormat = null)
        {
            string what = Convert.ToString(What);
            if (string.IsNullOrEmpty(what))
            {
                return null;
            }
            bool byColumns = SearchOrder != null && SearchOrder != Type.Missing && Convert.ToInt32(SearchOrder) == (int)XlSearchOrder.xlByColumns;
            bool whole = LookAt != null && LookAt != Type.Missing && Convert.ToInt32(LookAt) == (int)XlLookAt.xlWhole;
            bool values = LookIn != null && LookIn != Type.Missing && Convert.ToInt32(LookIn) == (int)XlFindLookIn.xlValues;
            var comparison = MatchCase is bool matchCase && matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            Func<KeyValuePair<long, CellData>, long> order = c => byColumns
                ? ((long)WorksheetClass.ColumnOf(c.Key) << 21) | (uint)WorksheetClass.RowOf(c.Key)
                : c.Key;
            var hits = StoredCells().Where(c =>
            {
                string text = values ? Display(c.Value.Value) : FormulaOf(c.Value);
                return whole ? string.Equals(text, what, comparison) : text.IndexOf(what, comparison) >= 0;
            }).OrderBy(order).ToList();
            if (hits.Count == 0)
            {
                return null;
            }
            var after = (After as RangeClass)?.First ?? AreaList.Last();
            long start = byColumns ? ((long)after.C2 << 21) | (uint)after.R2 : WorksheetClass.Key(after.R2, after.C2);
            if (After is RangeClass)
            {
                start = byColumns ? ((long)after.C1 << 21) | (uint)after.R1 : WorksheetClass.Key(after.R1, after.C1);
            }
            int index = SearchDirection == XlSearchDirection.xlNext ? hits.FindIndex(h => order(h) > start) : hits.FindLastIndex(h => order(h) < start);
            var next = index >= 0 ? hits[index] : SearchDirection == XlSearchDirection.xlNext ? hits[0] : hits[hits.Count - 1];
            return Cell(WorksheetClass.RowOf(next.Key), WorksheetClass.ColumnOf(next.Key));
        }

        public bool Replace(object What, object Replacement, object LookAt = null, object SearchOrder = null, object MatchCase = null, object MatchByte = null, object SearchFormat = null, object ReplaceFormat = null)
        {
            string what = Convert.ToString(What);
            string replacement = Convert.ToString(Replacement);
            bool matchCase = MatchCase is bool m && m;
            bool whole = LookAt != null && LookAt != Type.Missing && Convert.ToInt32(LookAt) == (int)XlLookAt.xlWhole;
            foreach (var cell in StoredCells().Where(c => !c.Value.IsEmpty))
            {
                string text = FormulaOf(cell.Value);
                string changed = whole
                    ? (string.Equals(text, what, matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) ? replacement : text)
                    : ReplaceText(text, what, replacement, matchCase);
                if (changed != text)
                {
                    SetContent(cell.Value, changed);
                }
            }
            return true;
        }

        private static string ReplaceText(string text, string what, string replacement, bool matchCase)
        {
            var comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            for (int i = text.IndexOf(what, comparison); i >= 0 && what.Length > 0; i = text.IndexOf(what, i + replacement.Length, comparison))
            {
                text = text.Substring(0, i) + replacement + text.Substring(i + what.Length);
            }
            return text;
        }

        /// <summary>
        /// Formula or constant cells, optionally only those holding numbers, text, logicals or
        /// errors (XlSpecialCellsValue flags); Excel fails when there are none.
        /// </summary>
        public Range SpecialCells(XlCellType Type, object Value = null)
        {
            int flags = Value == null || Value == System.Type.Missing ? 23 : Convert.ToInt32(Value);
            var cells = StoredCells().Where(c => !c.Value.IsEmpty && (Type == XlCellType.xlCellTypeFormulas) == (c.Value.Formula != null))
                .Where(c => (flags & (c.Value.Value is double || c.Value.Value is DateTime ? 1 : c.Value.Value is string ? 2 : c.Value.Value is bool ? 4 : c.Value.Value is int ? 16 : 0)) != 0)
                .OrderBy(c => c.Key)
                .Select(c => Area.Cell(WorksheetClass.RowOf(c.Key), WorksheetClass.ColumnOf(c.Key)))
                .ToList();
            return cells.Count > 0 ? new RangeClass(Sheet, cells) : throw A1.Error("No cells were found.");
        }

        /// <summary>
        /// Arrow n leads to the n-th precedent (or dependent) of the first cell; past the last
        /// arrow Excel returns the cell itself. Only one link per arrow is kept.
        /// </summary>
        public object NavigateArrow(object TowardPrecedent = null, object ArrowNumber = null, object LinkNumber = null)
        {
            if (LinkNumber != null && LinkNumber != Type.Missing && Convert.ToInt32(LinkNumber) > 1)
            {
                throw A1.Error();
            }
            var arrows = (Convert.ToBoolean(TowardPrecedent) ? Precedents() : Dependents()).ToList();
            int arrow = Convert.ToInt32(ArrowNumber);
            return arrow >= 1 && arrow <= arrows.Count ? new RangeClass(Sheet, new[] { arrows[arrow - 1] }) : Cell(First.R1, First.C1);
        }

        public object ShowPrecedents(object Remove = null) => true;

        public object ShowDependents(object Remove = null) => true;

        /// <summary>
        /// With a destination the cells (contents and formats) are repeated over it; without one
        /// they go to the clipboard for PasteSpecial.
        /// </summary>
        public object Copy(object Destination = null)
        {
            if (!(Destination is RangeClass destination))
            {
                Sheet.Book.App.Clipboard = this;
                return true;
            }
            CopyTo(destination, c => c.Clone());
            return true;
        }

        private void CopyTo(RangeClass destination, Func<CellData, CellData> copy)
        {
            Area source = First;
            Area target = destination.First;
            int tilesDown = Math.Max(1, target.Rows / source.Rows);
            int tilesAcross = Math.Max(1, target.Columns / source.Columns);
            var cells = StoredCells();
            foreach (var stale in destination.StoredCells())
            {
                int r = WorksheetClass.RowOf(stale.Key), c = WorksheetClass.ColumnOf(stale.Key);
                if (r < target.R1 + tilesDown * source.Rows && c < target.C1 + tilesAcross * source.Columns)
                {
                    destination.Sheet.CellMap.Remove(stale.Key);
                }
            }
            for (int i = 0; i < tilesDown; i++)
            {
                for (int j = 0; j < tilesAcross; j++)
                {
                    foreach (var cell in cells)
                    {
                        int r = WorksheetClass.RowOf(cell.Key) - source.R1 + target.R1 + i * source.Rows;
                        int c = WorksheetClass.ColumnOf(cell.Key) - source.C1 + target.C1 + j * source.Columns;
                        destination.Sheet.CellMap[WorksheetClass.Key(r, c)] = copy(cell.Value);
                    }
                }
            }
            destination.Sheet.Book.Saved = false;
        }

        public object PasteSpecial(XlPasteType Paste = XlPasteType.xlPasteAll, XlPasteSpecialOperation Operation = XlPasteSpecialOperation.xlPasteSpecialOperationNone, object SkipBlanks = null, object Transpose = null)
        {
            var source = Sheet.Book.App.Clipboard ?? throw A1.Error("PasteSpecial method of Range class failed");
            if (Paste == XlPasteType.xlPasteAll || Paste == XlPasteType.xlPasteFormulas || Paste == XlPasteType.xlPasteValues)
            {
                source.CopyTo(this, c => c.Clone());
            }
            return true;
        }

        /// <summary>
        /// Shifts the cells at and below (or right of) the range by its size, with hidden rows or
        /// columns and merged areas. Whole columns shift right, anything else down unless told.
        /// </summary>
        public object Insert(object Shift = null, object CopyOrigin = null)
        {
            bool right = Shift == null || Shift == Type.Missing ? First.EntireColumns && !First.EntireRows : Convert.ToInt32(Shift) == (int)XlInsertShiftDirection.xlShiftToRight;
            Move(First, right, right ? First.Columns : First.Rows);
            return true;
        }

        public object Delete(object Shift = null)
        {
            bool left = Shift == null || Shift == Type.Missing ? First.EntireColumns && !First.EntireRows : Convert.ToInt32(Shift) == (int)XlDeleteShiftDirection.xlShiftToLeft;
            foreach (var cell in StoredCells())
            {
                Sheet.CellMap.Remove(cell.Key);
            }
            Move(First, left, -(left ? First.Columns : First.Rows));
            return true;
        }

        private void Move(Area area, bool sideways, int by)
        {
            int start = sideways ? area.C1 : area.R1;
            Func<int, int, bool> inBand = (r, c) => sideways ? r >= area.R1 && r <= area.R2 : c >= area.C1 && c <= area.C2;
            var moved = new Dictionary<long, CellData>();
            foreach (var cell in Sheet.CellMap)
            {
                int r = WorksheetClass.RowOf(cell.Key), c = WorksheetClass.ColumnOf(cell.Key);
                if (inBand(r, c) && (sideways ? c : r) >= start)
                {
                    r += sideways ? 0 : by;
                    c += sideways ? by : 0;
                    if (r < 1 || c < 1 || r > Area.MaxRow || c > Area.MaxColumn)
                    {
                        continue;
                    }
                }
                moved[WorksheetClass.Key(r, c)] = cell.Value;
            }
            Sheet.CellMap.Clear();
            foreach (var cell in moved)
            {
                Sheet.CellMap[cell.Key] = cell.Value;
            }
            bool whole = sideways ? area.EntireColumns : area.EntireRows;
            if (whole)
            {
                var hidden = sideways ? Sheet.HiddenColumns : Sheet.HiddenRows;
                var shifted = hidden.Select(i => i >= start ? i + by : i).Where(i => i >= 1).ToList();
                hidden.Clear();
                hidden.UnionWith(shifted);
            }
            for (int i = 0; i < Sheet.Merged.Count; i++)
            {
                Area m = Sheet.Merged[i];
                if ((sideways ? m.C1 : m.R1) >= start && inBand(m.R1, m.C1))
                {
                    Sheet.Merged[i] = sideways ? new Area(m.R1, m.C1 + by, m.R2, m.C2 + by) : new Area(m.R1 + by, m.C1, m.R2 + by, m.C2);
                }
            }
            Sheet.Book.Saved = false;
        }

        public object Clear()
        {
            foreach (var cell in StoredCells())
            {
                Sheet.CellMap.Remove(cell.Key);
            }
            return true;
        }

        public object ClearContents()
        {
            foreach (var cell in StoredCells())
            {
                SetContent(cell.Value, null);
            }
            Sheet.Book.App.Raise(ApplicationClass.SheetChangeId, Sheet, this);
            return true;
        }

        public void Merge(object Across = null)
        {
            Sheet.Merged.RemoveAll(m => m.Intersects(First));
            Sheet.Merged.Add(First);
        }

        public bool AutoFit() => true;

        public void Activate()
        {
            Select();
        }

        public void Select()
        {
            if (Sheet.Book.ActiveSheet != Sheet)
            {
                Sheet.Activate();
            }
            Sheet.SelectionRange = this;
            Sheet.ActiveCellRange = Cell(First.R1, First.C1);
            Sheet.Book.App.Raise(ApplicationClass.SheetSelectionChangeId, Sheet, this);
        }

        public void Calculate()
        {
        }

        public void Dirty()
        {
        }

        #region Areas and enumeration

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Enumerate().GetEnumerator();
        }

        private IEnumerable<Range> Enumerate()
        {
            if (Kind == RangeKind.Rows)
            {
                return AreaList.SelectMany(a => Enumerable.Range(a.R1, a.Rows).Select(r => (Range)new RangeClass(Sheet, new[] { new Area(r, a.C1, r, a.C2) })));
            }
            if (Kind == RangeKind.Columns)
            {
                return AreaList.SelectMany(a => Enumerable.Range(a.C1, a.Columns).Select(c => (Range)new RangeClass(Sheet, new[] { new Area(a.R1, c, a.R2, c) })));
            }
            return AllCells().Select(c => (Range)Cell(c.Key, c.Value));
        }

        #endregion
    }

    internal class AreasClass : Areas
    {
        private readonly RangeClass myRange;

        public AreasClass(RangeClass range)
        {
            myRange = range;
        }

        public int Count => myRange.AreaList.Count;

        public Range this[int Index] => new RangeClass(myRange.Sheet, new[] { myRange.AreaList[Index - 1] });

        public IEnumerator GetEnumerator() => myRange.AreaList.Select(a => new RangeClass(myRange.Sheet, new[] { a })).GetEnumerator();
    }

    internal class BorderClass : Border
    {
        private readonly RangeClass myRange;
        private readonly XlBordersIndex myIndex;

        public BorderClass(RangeClass range, XlBordersIndex index)
        {
            myRange = range;
            myIndex = index;
        }

        public object LineStyle { get => myRange.BorderOf(myIndex)[0]; set => myRange.SetBorder(myIndex, 0, Convert.ToInt32(value)); }
        public object Weight { get => myRange.BorderOf(myIndex)[1]; set => myRange.SetBorder(myIndex, 1, Convert.ToInt32(value)); }
        public double Color { get => Convert.ToDouble(myRange.BorderOf(myIndex)[2]); set => myRange.SetBorder(myIndex, 2, value); }
    }
}
