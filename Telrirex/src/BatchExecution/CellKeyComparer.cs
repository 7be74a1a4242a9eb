/*
 * Orders cell keys first by sheet name, ignoring case under the current culture, then by row and
 * column. SortByRow compares rows first and SortByColumn compares columns first.
 */
using System.Collections.Generic;

namespace Telrirex.BatchExecution
{
    class CellKeyComparer : IComparer<CellKey>
    {
        private bool ByColumn { get; }

        private CellKeyComparer(bool byColumn = false)
        {
            ByColumn = byColumn;
        }

        public static CellKeyComparer SortByRow { get; } = new CellKeyComparer();

        public static CellKeyComparer SortByColumn { get; } = new CellKeyComparer(true);

        public int Compare(CellKey x, CellKey y)
        {
            var compareResult = System.StringComparer.CurrentCultureIgnoreCase.Compare(x.SheetName, y.SheetName);

            if (compareResult != 0)
            {
                return compareResult;
            }

            if (ByColumn)
            {
                // Plain subtraction cannot overflow because CellKey keeps rows and columns in
                // small positive ranges. Example: column 5 against column 1 gives 4, so the first
                // key sorts after.
                compareResult = x.Column - y.Column;

                if (compareResult != 0)
                {
                    return compareResult;
                }

                return x.Row - y.Row;
            }

            compareResult = x.Row - y.Row;

            if (compareResult != 0)
            {
                return compareResult;
            }

            return x.Column - y.Column;
        }
    }
}
