using System.Collections.Generic;

namespace Telrirex.BatchExecution
{
    /// <summary>
    /// Sorts cell keys by row/column
    /// </summary>
    internal class CellKeyComparer : IComparer<CellKey>
    {
        #region Public variables

        /// <summary>
        /// A comparer that sorts <see cref="CellKey"/> instances by row number first, and by column number second.
        /// </summary>
        public static CellKeyComparer SortByRow { get; } = new CellKeyComparer(false);

        /// <summary>
        /// A comparer that sorts <see cref="CellKey"/> instances by column number first, and by row number second.
        /// </summary>
        public static CellKeyComparer SortByColumn { get; } = new CellKeyComparer(true);

        #endregion // Public variables


        #region Properties

        private bool ByColumn { get; }

        #endregion // Properties


        #region Constructors

        private CellKeyComparer(bool byColumn = false)
        {
            ByColumn = byColumn;
        }

        #endregion // Constructors


        #region Public methods

        /// <summary>
        /// Sheets are compared by current culture ignoring case, which matches the upper-casing in
        /// CellKey when sheet names differ only in case.
        /// </summary>
        public int Compare(CellKey x, CellKey y)
        {
            int comparison = System.StringComparer.CurrentCultureIgnoreCase.Compare(x.SheetName, y.SheetName);
            if (comparison != 0)
                return comparison;
            if (ByColumn)
            {
                // Subtracting cannot overflow because rows and columns are bounded by the limits
                // in CellKey.Create.
                comparison = x.Column - y.Column;
                return comparison != 0 ? comparison : x.Row - y.Row;
            }
            else
            {
                comparison = x.Row - y.Row;
                return comparison != 0 ? comparison : x.Column - y.Column;
            }
        }

        #endregion // Public methods
    }
}
