using System;
using System.Collections.Generic;
using Telrirex.Excel;

namespace Telrirex
{
    /// <summary>
    /// Key to map the input cells of replications to output cells
    /// residing in their output range.
    /// </summary>
    class ReplicatorKey: IDisposable
    {
        #region Properties

        /// <summary>
        /// Gets zero based index row of the Repeater.
        /// </summary>
        public int Row { get; }

        /// <summary>
        /// Gets zero based index column of the Repeater.
        /// </summary>
        public int Column { get; }

        /// <summary>
        /// Gets the amount of contiguous cells to copy.
        /// </summary>
        public int Region { get; }

        /// <summary>
        /// Gets a dictionary with the relative offset of cells to the
        /// row and column of this instance mapped to
        /// a range pointing to the cell in the formula sheet.
        /// </summary>
        public Dictionary<Tuple<int, int>, JetRange> RegionCells { get; } = new Dictionary<Tuple<int, int>, JetRange>();

        /// <summary>
        /// Array of formulas for this region.
        /// </summary>
        public object[,] RegionFormulas { get; set; }
        #endregion

        /// <summary>
        /// Region counts contiguous cells starting at Row and Column, and RegionCells keys are
        /// offsets relative to them.
        /// </summary>
        public ReplicatorKey(int row, int column, int region)
        {
            Row = row;
            Column = column;
            Region = region;
        }

        public override string ToString()
        {
            // Only the row, column and region are shown; RegionCells is left out.
            return $"ReplicatorKey: R{Row}C{Column} Region:{Region}";
        }

        /// <summary>
        /// Every range in RegionCells is disposed here, while RegionFormulas is not touched.
        /// </summary>
        public void Dispose()
        {
            foreach (var cell in RegionCells.Values)
            {
                cell.Dispose();
            }
        }
    }
}
