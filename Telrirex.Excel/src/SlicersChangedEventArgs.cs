/*
 * Event data naming the slicers that changed, together with the PivotTable they belong to, both
 * set at construction.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;

namespace Telrirex.Excel
{
    internal class SlicersChangedEventArgs : EventArgs
    {
        private IEnumerable<string> mySlicers;

        public IEnumerable<string> Slicers
        {
            get
            {
                // A null list given to the constructor is replaced by an empty list on first read,
                // so handlers can enumerate Slicers without a null check.
                return mySlicers ?? (mySlicers = new List<string>());
            }
            private set
            {
                mySlicers = value;
            }
        }
        public PivotTable PivotTable { get; private set; }

        public SlicersChangedEventArgs(IEnumerable<string> slicers, PivotTable pivotTable) : this()
        {
            Slicers = slicers;
            PivotTable = pivotTable;
        }

        private SlicersChangedEventArgs() { }
    }
}
