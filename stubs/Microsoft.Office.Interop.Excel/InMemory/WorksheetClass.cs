// Stand-in for Excel's Worksheet object (part of the Excel interop stand-in): an in-memory sheet whose
// cells, hidden rows and columns, outline levels, merged areas, tables and pictures live in this
// process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Content and format of one cell.
    /// </summary>
    internal class CellData
    {
        public object Value;
        public string Formula;
        public object NumberFormat = "General";
        public bool Locked = true;
        public int HorizontalAlignment = 1;
        public int IndentLevel;
        public double FontColor;
        public bool Bold;
        public bool Italic;
        public double FontSize = 11;
        public double InteriorColor = 16777215;
        public Dictionary<XlBordersIndex, object[]> Borders = new Dictionary<XlBordersIndex, object[]>();

        public bool IsEmpty => Value == null && Formula == null;

        public CellData Clone()
        {
            var copy = (CellData)MemberwiseClone();
            copy.Borders = Borders.ToDictionary(b => b.Key, b => (object[])b.Value.Clone());
            return copy;
        }
    }

    internal class WorksheetClass : Worksheet
    {
        private string myPassword;

        public WorksheetClass(WorkbookClass book, string name)
        {
            Book = book;
            SheetName = name;
        }

        public WorkbookClass Book { get; }
        public string SheetName { get; set; }
        public Dictionary<long, CellData> CellMap { get; private set; } = new Dictionary<long, CellData>();
        public HashSet<int> HiddenRows { get; private set; } = new HashSet<int>();
        public HashSet<int> HiddenColumns { get; private set; } = new HashSet<int>();
        public Dictionary<int, double> OutlineLevels { get; private set; } = new Dictionary<int, double>();
        public HashSet<int> PageBreaks { get; private set; } = new HashSet<int>();
        public List<Area> Merged { get; private set; } = new List<Area>();
        public List<ListObjectClass> Tables { get; private set; } = new List<ListObjectClass>();
        public List<ShapeClass> ShapeList { get; private set; } = new List<ShapeClass>();
        public List<PivotTableClass> PivotList { get; private set; } = new List<PivotTableClass>();
        public List<ChartObjectClass> ChartList { get; private set; } = new List<ChartObjectClass>();
        public RangeClass ActiveCellRange { get; set; }
        public RangeClass SelectionRange { get; set; }

        public static long Key(int row, int column) => ((long)row << 15) | (uint)column;

        public static int RowOf(long key) => (int)(key >> 15);

        public static int ColumnOf(long key) => (int)(key & 0x7FFF);

        public CellData GetCell(int row, int column) => CellMap.TryGetValue(Key(row, column), out CellData cell) ? cell : null;

        public CellData EnsureCell(int row, int column)
        {
            long key = Key(row, column);
            if (!CellMap.TryGetValue(key, out CellData cell))
            {
                CellMap[key] = cell = new CellData();
            }
            return cell;
        }

        public Application Application => Book.App;
        public object Parent => Book;

        public string Name
        {
            get => SheetName;
            set
            {
                if (string.IsNullOrEmpty(value) || value.Length > 31 || value.IndexOfAny(new[] { '\\', '/', '*', '?', '[', ']', ':' }) >= 0
                    || Book.SheetList.Any(s => s != this && string.Equals(s.SheetName, value, StringComparison.OrdinalIgnoreCase)))
                {
                    throw A1.Error("That name is already taken or is not a valid sheet name.");
                }
                SheetName = value;
            }
        }

        public int Index => Book.SheetList.IndexOf(this) + 1;
        public XlSheetVisibility Visible { get; set; } = XlSheetVisibility.xlSheetVisible;
        public Range Cells => new RangeClass(this, new[] { new Area(1, 1, Area.MaxRow, Area.MaxColumn) });
        public Range Rows => new RangeClass(this, new[] { new Area(1, 1, Area.MaxRow, Area.MaxColumn) }, RangeKind.Rows);
        public Range Columns => new RangeClass(this, new[] { new Area(1, 1, Area.MaxRow, Area.MaxColumn) }, RangeKind.Columns);

        /// <summary>
        /// From A1 (or the first used cell) to the last used cell; A1 alone on an empty sheet.
        /// </summary>
        public Range UsedRange
        {
            get
            {
                // Only cells with a value or formula count here, so a cell that is merely
                // formatted does not widen the range, unlike Excel, whose UsedRange also takes in
                // formatted cells.
                var keys = CellMap.Where(c => !c.Value.IsEmpty).Select(c => c.Key).ToList();
                if (keys.Count == 0)
                {
                    return new RangeClass(this, new[] { Area.Cell(1, 1) });
                }
                return new RangeClass(this, new[] { new Area(keys.Min(k => RowOf(k)), keys.Min(k => ColumnOf(k)), keys.Max(k => RowOf(k)), keys.Max(k => ColumnOf(k))) });
            }
        }

        public Names Names => new NamesClass(Book, this);
        public CustomProperties CustomProperties { get; private set; } = new PropertiesClass();
        public ListObjects ListObjects => new ListObjectsClass(this);
        public Shapes Shapes => new ShapesClass(this);
        public bool ProtectContents { get; private set; }
        public bool AutoFilterMode { get; set; }
        public bool DisplayPageBreaks { get; set; }

        /// <summary>
        /// Cell1 is an address ("A1:B2", "3:5", "Sheet1!A1") or a defined name, or with Cell2 one
        /// corner of the range they span.
        /// </summary>
        public Range get_Range(object Cell1, object Cell2 = null)
        {
            if (Cell1 is RangeClass first)
            {
                var second = Cell2 as RangeClass ?? first;
                var a = first.AreaList[0];
                var b = second.AreaList[0];
                return new RangeClass(this, new[] { new Area(Math.Min(a.R1, b.R1), Math.Min(a.C1, b.C1), Math.Max(a.R2, b.R2), Math.Max(a.C2, b.C2)) });
            }
            string address = Convert.ToString(Cell1);
            if (Cell2 != null && Cell2 != Type.Missing)
            {
                address += ":" + Convert.ToString(Cell2);
            }
            return Resolve(address) ?? throw A1.Error();
        }

        internal RangeClass Resolve(string address)
        {
            string local = A1.SplitSheet(address.Trim(), out string sheetName);
            WorksheetClass sheet = sheetName == null ? this : Book.GetSheet(sheetName);
            if (sheet == null)
            {
                return null;
            }
            if (A1.TryParse(local.Replace("$", string.Empty), out List<Area> areas))
            {
                return new RangeClass(sheet, areas);
            }
            NameClass name = Book.NameList.FirstOrDefault(n => string.Equals(n.LocalName, local, StringComparison.OrdinalIgnoreCase) && (n.Scope == null || n.Scope == sheet));
            return name?.RefersToRange as RangeClass;
        }

        /// <summary>
        /// Given an index, this stub throws; Excel's PivotTables(Index) returns the single pivot
        /// table with that number or name.
        /// </summary>
        public object PivotTables(object Index = null) => Index == null || Index == Type.Missing ? new PivotTablesClass(this) : throw A1.Error();

        /// <summary>
        /// Given an index, this stub throws; Excel's ChartObjects(Index) returns the single chart
        /// object with that number or name.
        /// </summary>
        public object ChartObjects(object Index = null) => Index == null || Index == Type.Missing ? new ChartObjectsClass(this) : throw A1.Error();

        public Pictures Pictures() => new ShapesClass(this);

        public object Pictures(object Index) => Index == null || Index == Type.Missing ? (object)Pictures() : new ShapesClass(this).Item(Index);

        /// <summary>
        /// An address or name gives its range, a literal its value, anything else #NAME?.
        /// </summary>
        public object Evaluate(object Name)
        {
            if (!(Name is string text))
            {
                return Name;
            }
            text = text.Trim();
            if (text.StartsWith("="))
            {
                text = text.Substring(1);
            }
            // Only addresses, defined names and plain literals are handled; any other expression,
            // such as "1+2" or "SUM(A1:A3)", falls through to the #NAME? error code, whereas Excel
            // computes it.
            return (object)Resolve(text) ?? EvaluateConstant(text);
        }

        internal static object EvaluateConstant(string text)
        {
            if (text.Length >= 2 && text.StartsWith("\"") && text.EndsWith("\""))
            {
                return text.Substring(1, text.Length - 2).Replace("\"\"", "\"");
            }
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
            {
                return number;
            }
            if (bool.TryParse(text, out bool flag))
            {
                return flag;
            }
            return ErrorName;
        }

        internal const int ErrorName = -2146826259;

        public void Activate()
        {
            Book.ActiveSheet = this;
            if (Book.App.ActiveBook != Book)
            {
                Book.Activate();
            }
            Book.App.Raise(ApplicationClass.SheetActivateId, this);
        }

        public void Calculate()
        {
            // Nothing is recalculated in this stub: formulas keep their stored values and only the
            // SheetCalculate event is raised, while Excel's Calculate recomputes the sheet's
            // formulas.
            Book.App.Raise(ApplicationClass.SheetCalculateId, this);
        }

        /// <summary>
        /// The copy ("Name (2)") gets the cells, layout and sheet-level names, and becomes active.
        /// </summary>
        public void Copy(object Before = null, object After = null)
        {
            string name = SheetName.Length > 27 ? SheetName.Substring(0, 27) : SheetName;
            int n = 2;
            while (Book.GetSheet(name + " (" + n + ")") != null)
            {
                n++;
            }
            // Tables, shapes, pivot tables and charts are left out of the copy here, unlike Excel,
            // which copies them with the sheet.
            var copy = new WorksheetClass(Book, name + " (" + n + ")")
            {
                CellMap = CellMap.ToDictionary(c => c.Key, c => c.Value.Clone()),
                HiddenRows = new HashSet<int>(HiddenRows),
                HiddenColumns = new HashSet<int>(HiddenColumns),
                OutlineLevels = new Dictionary<int, double>(OutlineLevels),
                PageBreaks = new HashSet<int>(PageBreaks),
                Merged = new List<Area>(Merged),
                Visible = Visible
            };
            foreach (CustomProperty property in CustomProperties)
            {
                copy.CustomProperties.Add(property.Name, property.Value);
            }
            foreach (NameClass local in Book.NameList.Where(x => x.Scope == this).ToList())
            {
                Book.NameList.Add(new NameClass(Book, copy, local.LocalName, local.RefersTo) { Visible = local.Visible });
            }
            // With neither Before nor After, the copy goes right after this sheet in the same
            // workbook; Excel instead puts it into a new workbook.
            Book.InsertSheet(copy, Before as WorksheetClass, After as WorksheetClass ?? (Before == null ? this : null));
            copy.Activate();
        }

        public void Delete()
        {
            // Only the sole remaining sheet is refused here; Excel also refuses to delete the last
            // visible sheet while hidden ones remain.
            if (Book.SheetList.Count == 1)
            {
                throw A1.Error("A workbook must contain at least one visible worksheet.");
            }
            Book.SheetList.Remove(this);
            Book.NameList.RemoveAll(n => n.Scope == this);
            if (Book.ActiveSheet == this)
            {
                Book.ActiveSheet = Book.SheetList[0];
            }
        }

        public void Protect(object Password = null)
        {
            myPassword = Password as string;
            ProtectContents = true;
        }

        public void Unprotect(object Password = null)
        {
            if (myPassword != null && !Equals(myPassword, Password))
            {
                throw A1.Error("The password you supplied is not correct.");
            }
            ProtectContents = false;
        }

        public void ResetAllPageBreaks()
        {
            PageBreaks.Clear();
        }

        /// <summary>
        /// Writes the used range's shown values as CSV, tab-separated text or an HTML table.
        /// </summary>
        public void SaveAs(string Filename, object FileFormat = null)
        {
            // Without a FileFormat this stub writes CSV, and for any format it writes only the
            // used range's shown text (a bare table for HTML); Excel's SaveAs keeps the workbook's
            // own format when none is given.
            var format = FileFormat is XlFileFormat f ? f : XlFileFormat.xlCSV;
            var used = (RangeClass)UsedRange;
            var area = used.AreaList[0];
            var sb = new StringBuilder(format == XlFileFormat.xlHtml ? "<html><body><table>\r\n" : string.Empty);
            for (int r = area.R1; r <= area.R2; r++)
            {
                var texts = Enumerable.Range(area.C1, area.Columns).Select(c => RangeClass.Display(GetCell(r, c)?.Value)).ToList();
                switch (format)
                {
                    case XlFileFormat.xlHtml:
                        sb.Append("<tr>").Append(string.Concat(texts.Select(t => "<td>" + WebUtility.HtmlEncode(t) + "</td>"))).Append("</tr>\r\n");
                        break;
                    case XlFileFormat.xlCSV:
                        sb.Append(string.Join(",", texts.Select(t => t.IndexOfAny(new[] { ',', '"', '\n' }) >= 0 ? "\"" + t.Replace("\"", "\"\"") + "\"" : t))).Append("\r\n");
                        break;
                    default:
                        sb.Append(string.Join("\t", texts)).Append("\r\n");
                        break;
                }
            }
            if (format == XlFileFormat.xlHtml)
            {
                sb.Append("</table></body></html>\r\n");
            }
            File.WriteAllText(Filename, sb.ToString());
        }
    }
}
