// Stand-in for Excel's tables, pictures, pivot tables, charts and command bars (part of the Excel interop stand-in).
// Tables, pictures, pivot tables and charts are kept on the in-memory sheet; pivot tables and charts
// hold no data (see Pivots.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    internal class ListObjectClass : ListObject
    {
        private readonly WorksheetClass mySheet;

        public ListObjectClass(WorksheetClass sheet, Area area, string name)
        {
            mySheet = sheet;
            Area = area;
            Name = name;
        }

        public Area Area { get; private set; }
        public string Name { get; set; }
        public Range Range => new RangeClass(mySheet, new[] { Area });
        public Range HeaderRowRange => new RangeClass(mySheet, new[] { new Area(Area.R1, Area.C1, Area.R1, Area.C2) });
        public Range DataBodyRange => Area.Rows - (ShowTotals ? 2 : 1) < 1 ? null : new RangeClass(mySheet, new[] { new Area(Area.R1 + 1, Area.C1, Area.R2 - (ShowTotals ? 1 : 0), Area.C2) });
        public Range TotalsRowRange => ShowTotals ? new RangeClass(mySheet, new[] { new Area(Area.R2, Area.C1, Area.R2, Area.C2) }) : null;
        public bool ShowAutoFilter { get; set; } = true;

        private bool myShowTotals;

        /// <summary>
        /// The totals row is added below the table, and taken away again.
        /// </summary>
        public bool ShowTotals
        {
            get => myShowTotals;
            set
            {
                if (value != myShowTotals)
                {
                    Area = new Area(Area.R1, Area.C1, Area.R2 + (value ? 1 : -1), Area.C2);
                    myShowTotals = value;
                }
            }
        }

        /// <summary>
        /// The table goes, and its cells with it.
        /// </summary>
        public void Delete()
        {
            Range.Clear();
            mySheet.Tables.Remove(this);
        }

        /// <summary>
        /// The table goes, and its cells stay as plain cells.
        /// </summary>
        public void Unlist() => mySheet.Tables.Remove(this);
    }

    internal class ListObjectsClass : ListObjects
    {
        private readonly WorksheetClass mySheet;

        public ListObjectsClass(WorksheetClass sheet)
        {
            mySheet = sheet;
        }

        public int Count => mySheet.Tables.Count;

        public ListObject this[object Index] => Index is string name
            ? mySheet.Tables.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw A1.Error()
            : mySheet.Tables[Convert.ToInt32(Index) - 1];

        public ListObject Add(XlListObjectSourceType SourceType = XlListObjectSourceType.xlSrcRange, object Source = null, object LinkSource = null, XlYesNoGuess XlListObjectHasHeaders = XlYesNoGuess.xlGuess, object Destination = null)
        {
            // The first row is always taken as the header, and SourceType, XlListObjectHasHeaders
            // and Destination are ignored; Excel inserts a header row for xlNo.
            var range = Source as RangeClass ?? (RangeClass)mySheet.get_Range(Source);
            if (mySheet.Tables.Any(t => t.Area.Intersects(range.AreaList[0])))
            {
                throw A1.Error("A table can't overlap another table.");
            }
            int n = mySheet.Book.SheetList.Sum(s => s.Tables.Count) + 1;
            var table = new ListObjectClass(mySheet, range.AreaList[0], "Table" + n);
            mySheet.Tables.Add(table);
            return table;
        }

        public IEnumerator GetEnumerator() => mySheet.Tables.ToList().GetEnumerator();
    }

    internal class ShapeClass : Shape, Picture
    {
        private readonly WorksheetClass mySheet;

        public ShapeClass(WorksheetClass sheet, string name)
        {
            mySheet = sheet;
            Name = name;
        }

        public string Name { get; set; }

        public void Delete()
        {
            mySheet.ShapeList.Remove(this);
        }

        object Picture.Delete()
        {
            Delete();
            return true;
        }
    }

    internal class ShapesClass : Shapes, Pictures
    {
        private readonly WorksheetClass mySheet;

        public ShapesClass(WorksheetClass sheet)
        {
            mySheet = sheet;
        }

        public int Count => mySheet.ShapeList.Count;

        public ShapeClass Item(object Index) => Index is string name
            ? mySheet.ShapeList.FirstOrDefault(s => s.Name == name) ?? throw A1.Error()
            : mySheet.ShapeList[Convert.ToInt32(Index) - 1];

        Shape Shapes.Item(object Index) => Item(Index);

        Picture Pictures.Item(object Index) => Item(Index);

        public Shape AddPicture(string Filename, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width, float Height)
        {
            // The file is not read, and position and size are not kept in this stub; Excel fails
            // on a missing file.
            var shape = new ShapeClass(mySheet, "Picture " + (mySheet.ShapeList.Count + 1));
            mySheet.ShapeList.Add(shape);
            return shape;
        }

        public IEnumerator GetEnumerator() => mySheet.ShapeList.ToList().GetEnumerator();
    }

    internal class PivotTablesClass : PivotTables
    {
        private readonly WorksheetClass mySheet;

        public PivotTablesClass(WorksheetClass sheet)
        {
            mySheet = sheet;
        }

        public int Count => mySheet.PivotList.Count;

        public PivotTable Item(object Index) => Index is string name
            ? mySheet.PivotList.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw A1.Error()
            : mySheet.PivotList[Convert.ToInt32(Index) - 1];

        public IEnumerator GetEnumerator() => mySheet.PivotList.ToList().GetEnumerator();
    }

    internal class ChartObjectsClass : ChartObjects
    {
        private readonly WorksheetClass mySheet;

        public ChartObjectsClass(WorksheetClass sheet)
        {
            mySheet = sheet;
        }

        public int Count => mySheet.ChartList.Count;

        public ChartObject Item(object Index) => Index is string name
            ? mySheet.ChartList.FirstOrDefault(c => c.Name == name) ?? throw A1.Error()
            : mySheet.ChartList[Convert.ToInt32(Index) - 1];

        public ChartObject Add(double Left, double Top, double Width, double Height)
        {
            var chart = new ChartObjectClass(mySheet, "Chart " + (mySheet.ChartList.Count + 1)) { Left = Left, Top = Top, Width = Width, Height = Height };
            mySheet.ChartList.Add(chart);
            return chart;
        }

        public IEnumerator GetEnumerator() => mySheet.ChartList.ToList().GetEnumerator();
    }

    internal class CommandBarsClass : List<CommandBarClass>, CommandBars
    {
    }

    internal class CommandBarClass : CommandBar
    {
        public bool Enabled { get; set; } = true;
    }
}
