namespace Telrirex.Services.Shared.Models.Budgeting
{
    /// <summary>
    /// Represents a cell of an Excel spreadsheet
    /// </summary>
    public class Cell
    {
        /// <summary>
        /// One-based sheet positions; the layout places its first content at row 2, column 2.
        /// </summary>
        public int Row              { get; private set; }
        public int Column           { get; private set; }

        public Cell(int row, int column)
        {
            Row = row;
            Column = column;
        }
    }
}
