/*
 * Orders JetRange values by cell position: across rows it compares row first and then column, and
 * any other direction compares column first and then row; null arguments throw rather than sort.
 */
using Telrirex.Excel.Shared.Enums;
using System;
using System.Collections.Generic;

namespace Telrirex.Excel
{
    class JetRangeComparer : Comparer<JetRange>
    {
        SearchDirection Direction { get; set; }

        public JetRangeComparer(SearchDirection direction)
        {
            Direction = direction;
        }

        public override int Compare(JetRange x, JetRange y)
        {
            if (x == null || y == null)
            {
                throw new ArgumentNullException();
            }

            // Any direction other than AcrossRows uses column-major order; across rows, row 1
            // column 5 precedes row 2 column 1.
            if(Direction == SearchDirection.AcrossRows)
            {
                if(x.Row != y.Row)
                {
                    return x.Row.CompareTo(y.Row);
                }
                return x.Column.CompareTo(y.Column);
            }
            if (x.Column != y.Column)
            {
                return x.Column.CompareTo(y.Column);
            }
            return x.Row.CompareTo(y.Row);
        }
    }
}
