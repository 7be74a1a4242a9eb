using System.Drawing;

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
        Absolute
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

        public int Sheet { get; }

        public Point Start { get; }

        public Point End { get; }
    }
}
