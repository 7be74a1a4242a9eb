using System.Drawing;
using System.Xml.Linq;

namespace GartaDex
{
    /// <summary>
    /// How a cell reference is anchored: "A1", "A$1", "$A1" or "$A$1".
    /// </summary>
    public enum AddressMode
    {
        Relative,
        RowAbsolute,
        ColumnAbsolute,
        Absolute,
        // A name on the report options sheet: it is placed by the options grid, not by the drop.
        Options,
        // A sheet-local name kept as an R1C1 offset from the cell that uses it.
        R1C1Style
    }

    /// <summary>
    /// A cell or a rectangular range of one sheet. Start and End hold X = column and Y = row; a
    /// single cell has End equal to Start.
    /// </summary>
    public struct Location
    {
        public Location(int sheet, int column, int row)
            : this(sheet, column, row, column, row)
        {
        }

        public Location(int sheet, int column, int row, int column2, int row2)
        {
            Sheet = sheet;
            Start = new Point(column, row);
            End = new Point(column2, row2);
        }

        public Location(int sheet, Point start, Point end)
            : this(sheet, start.X, start.Y, end.X, end.Y)
        {
        }

        public int Sheet { get; }

        /// <summary>The index of the sheet (the same as Sheet).</summary>
        public int GridIndex => Sheet;

        public Point Start { get; }

        public Point End { get; }

        /// <summary>
        /// Reads a location element written by <see cref="ToElement"/>; a null element gives the default location.
        /// </summary>
        public static Location LoadXml(XElement element)
        {
            if (element == null)
            {
                return default;
            }
            int Read(string name) => (int?)element.Attribute(name) ?? 0;
            return new Location(Read("gridIndex"), Read("column"), Read("row"), Read("column2"), Read("row2"));
        }

        /// <summary>
        /// Writes the location as a "location" element in the namespace of the snippets (the default namespace unless given).
        /// </summary>
        public XElement ToElement(string xmlNamespace = "http://www.vendor.example/snippets.ns")
        {
            return new XElement(XName.Get("location", xmlNamespace),
                new XAttribute("gridIndex", Sheet), new XAttribute("column", Start.X), new XAttribute("row", Start.Y),
                new XAttribute("column2", End.X), new XAttribute("row2", End.Y));
        }
    }
}
