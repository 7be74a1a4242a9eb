using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;

using GartaDex;


namespace Telrirex.BatchExecution
{
    /// <summary> Stores the locations of all Jet functions for a workbook. </summary>
    [SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces", Justification = "Conflict with Jet.Function namespace is not an issue here.")]
    internal class JetFunctionLocationCollection : IDisposable
    {
        /// <summary> An axis for the collection of locations. </summary>
        private class Axis : IComparable<Axis>
        {
            private List<Cell> myCells;


            /// <summary> The row or column index for the axis. </summary>
            /// <value> The index. </value>
            public int Index { get; set; }
            /// <summary> The cells using this axis. </summary>
            public List<Cell> Cells
            {
                // Created on first use, so Cells is never null.
                get { return myCells ?? (myCells = new List<Cell>()); }
            }


            /// <overloads> Initializes a new instance of the <see cref="Axis" /> class. </overloads>
            /// <summary> Initializes a new instance of the <see cref="Axis" /> class. </summary>
            public Axis(Int32 index)
            {
                Index = index;
            }

            /// <summary> Clones the axis. </summary>
            public Axis Clone(Int32 index, Int32 exclude, Boolean addCloneCellsToOtherAxis)
            {
                var myAxis = new Axis(index);
                // Whether this axis is a row is read from its first cell. An empty axis yields
                // false, but it has no cells to copy anyway.
                var isRows = Cells.FirstOrDefault()?.Row == this;
                foreach (var myCell in Cells)
                {
                    // The && operators bind tighter than ||, so this means: a row keeps cells
                    // whose column is not excluded, and a column keeps cells whose row is not
                    // excluded. An exclusion of -1 keeps every cell.
                    if (isRows && myCell.Column.Index != exclude || !isRows && myCell.Row.Index != exclude)
                    {
                        // A cloned row takes the new row axis and keeps each cell's existing
                        // column axis. A cloned column keeps each cell's row axis and takes the
                        // new column axis.
                        var myOtherAxis = isRows ? myAxis : myCell.Row;
                        var myNewAxis = isRows ? myCell.Column : myAxis;
                        var myNewCell = new Cell(myOtherAxis, myNewAxis);
                        // When true, each new cell is also added to the shared perpendicular axis,
                        // so lookups from either direction find it. CopySheet passes false because
                        // it rebuilds its own column axes.
                        if (addCloneCellsToOtherAxis)
                        {
                            if (isRows)
                                myNewCell.Column.Cells.Add(myNewCell);
                            else
                                myNewCell.Row.Cells.Add(myNewCell);
                        }
                        myAxis.Cells.Add(myNewCell);
                    }
                }
                return myAxis;
            }

            /// <summary> Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object. </summary>
            /// <param name="other">An object to compare with this instance.</param>
            /// <returns>A value that indicates the relative order of the objects being compared. The return value has these meanings: Value Meaning Less than zero This instance precedes <paramref name="other" /> in the sort order. Zero This instance occurs in the same position in the sort order as <paramref name="other" />. Greater than zero This instance follows <paramref name="other" /> in the sort order.</returns>
            public Int32 CompareTo(Axis other)
            {
                // Axes order by Index alone. Two axes with the same index compare equal, which
                // lets a fresh Axis(row) act as a search key for an existing one.
                return Index.CompareTo(other.Index);
            }
        }

        /// <summary> A cell containing a Jet function. </summary>
        private class Cell
        {
            /// <summary> The row in which the cell resides. </summary>
            /// <value> The row. </value>
            public Axis Row { get; }
            /// <summary> The column in which the cell resides. </summary>
            /// <value> The column. </value>
            public Axis Column { get; set; }

            /// <summary> Initializes a new instance of the <see cref="Cell" /> class. </summary>
            public Cell(Axis row, Axis column)
            {
                Row = row;
                Column = column;
            }
        }


        private LargeDictionary<String, SkipList<Axis>> myRows;
        private LargeDictionary<String, SkipList<Axis>> myColumns;


        /// <summary> The names of all sheets with colllections of locations for Jet functions. </summary>
        /// <value> The sheet names. </value>
        public IEnumerable<String> SheetNames
        {
            get
            {
                using (Lock.EnterRead())
                    return Rows.Keys;
            }
        }

        /// <summary> Indicates whether or not the collection has any locations for Jet function in any sheet. </summary>
        /// <value> <see langword="true" /> if the collection has locations for Jet functions for any sheet, <see langword="false" /> otherwise. </value>
        public Boolean HasFunctions
        {
            get
            {
                using (Lock.EnterRead())
                    return Rows.Count > 0;
            }
        }

        /// <summary> A collection of sheets with a sorted list of locations for Jet functions by row. </summary>
        /// <value> The rows. </value>
        private LargeDictionary<String, SkipList<Axis>> Rows
        {
            // Sheet names match regardless of case, using the current culture.
            get { return myRows ?? (myRows = new LargeDictionary<String, SkipList<Axis>>(StringComparer.CurrentCultureIgnoreCase)); }
        }

        /// <summary> A collection of sheets with a sorted list of locations for Jet functions by column. </summary>
        /// <value> The columns. </value>
        private LargeDictionary<String, SkipList<Axis>> Columns
        {
            get { return myColumns ?? (myColumns = new LargeDictionary<String, SkipList<Axis>>(StringComparer.CurrentCultureIgnoreCase)); }
        }

        /// <summary> Lock to synchronize access when modifying this collection. </summary>
        /// <value> The lock. </value>
        private ReadWriteLock Lock { get; } = new ReadWriteLock();


        /// <summary> Initializes a new instance of the <see cref="JetFunctionLocationCollection" /> class. </summary>
        public JetFunctionLocationCollection()
        {
            JetLogger.Instance.Log();

            Mediator.Instance.RegisterAction(MediatorNotifications.InsertRows, (Action<String, Int32, Int32>) InsertRows);
            Mediator.Instance.RegisterAction(MediatorNotifications.InsertColumns, (Action<String, Int32, Int32>) InsertColumns);
            Mediator.Instance.RegisterAction(MediatorNotifications.CopyRows, (Action<String, Int32, Int32, Int32, Int32>) CopyRows);
            Mediator.Instance.RegisterAction(MediatorNotifications.CopyColumns, (Action<String, Int32, Int32, Int32, Int32>) CopyColumns);
            Mediator.Instance.RegisterAction(MediatorNotifications.CopySheet, (Action<String, String[], Point>) CopySheet);
            Mediator.Instance.RegisterAction(MediatorNotifications.ChangeSheetName, (Action<String, String>) ChangeSheetName);
        }

        /// <summary> Adds the specified address to the collection of Jet function locations. </summary>
        public void Add(String address)
        {
            JetLogger.Instance.Log(() => address);

            // An empty or unparsable address adds nothing. In the parsed location, Y is the row
            // and X is the column.
            using (Lock.EnterWrite())
                if (!String.IsNullOrEmpty(address) && ExcelReference.ParseString(address, out var sheetName, out var location, out var mode))
                    Add(sheetName, location.Start.Y, location.Start.X);
        }

        /// <summary> Adds the specified location to the collection of Jet function locations. </summary>
        public void Add(String sheetName, Int32 row, Int32 column)
        {
            if (String.IsNullOrEmpty(sheetName))
                throw new ArgumentNullException(nameof(sheetName));

            using (Lock.EnterWrite())
            {
                // Both dictionaries gain an entry for the sheet in the same locked step.
                var myRows = Rows.TryAdd(sheetName, () => new SkipList<Axis>());
                var myColumns = Columns.TryAdd(sheetName, () => new SkipList<Axis>());

                // The axis returned by Add, not the one passed in, is linked to the cell. This way
                // a cell joins whatever axis the list holds for that index.
                var myRow = myRows.Add(new Axis(row));
                var myColumn = myColumns.Add(new Axis(column));
                var myCell = new Cell(myRow, myColumn);

                myRow.Cells.Add(myCell);
                myColumn.Cells.Add(myCell);
            }
        }

        /// <summary> Removes the specified cells from the collection of Jet function locations. </summary>
        public void RemoveCells(String sheetName, IEnumerable<CellKey> cells)
        {
            if (String.IsNullOrEmpty(sheetName))
                throw new ArgumentNullException(nameof(sheetName));
            if (cells == null)
                throw new ArgumentNullException(nameof(cells));

            using (Lock.EnterWrite())
            {
                // Both passes run under one write lock, so readers never see rows and columns out
                // of step.
                RemoveRowCells(sheetName, cells);
                RemoveColumnCells(sheetName, cells);
            }
        }

        /// <overloads> Removes all locations from the collection. </overloads>
        /// <summary> Removes all locations from the collection. </summary>
        /// <remarks> This method should only be used when the Excel model is being disposed; e.g., when switching license levels. </remarks>
        public void Clear()
        {
            JetLogger.Instance.Log();

            using (Lock.EnterWrite())
            {
                Rows.Clear();
                Columns.Clear();
            }
        }

        /// <summary> Enumerates all the locations for Jet functions in the given worksheet. </summary>
        /// <remarks> The iterator takes a thread read/write lock when the first time this function is enumerated and releases it when the enumeration is complete. </remarks>
        public IEnumerable<Point> GetJetFunctionLocations(String sheet, Int32 startRow = -1, Int32 endRow = -1)
        {
            JetLogger.Instance.Log();

            using (Lock.EnterRead())
            {
                if (String.IsNullOrEmpty(sheet))
                    throw new ArgumentNullException(nameof(sheet));
                if (!Rows.TryGetValue(sheet, out SkipList<Axis> myRows))
                    throw new ArgumentOutOfRangeException(nameof(sheet));
                if (startRow == -1)
                {
                    foreach (var myRow in myRows)
                        foreach (var myCell in myRow.Cells)
                            yield return new Point(myCell.Column.Index, myCell.Row.Index);
                }
                else
                {
                    foreach (var myRow in myRows.GetSubList(new Axis(startRow), new Axis(endRow)))
                        foreach (var myCell in myRow.Cells)
                            yield return new Point(myCell.Column.Index, myCell.Row.Index);
                }
            }
        }

        /// <summary> Gets the Jet usage range address for the given sheet. </summary>
        public Boolean TryGetJetUsedRangeAddress(String sheet, Int32 startRow, Int32 endRow, out Point offset, out String address)
        {
            JetLogger.Instance.Log(() => sheet);

            using (Lock.EnterRead())
            {
                if (String.IsNullOrEmpty(sheet))
                    throw new ArgumentNullException(nameof(sheet));
                if (!Rows.TryGetValue(sheet, out SkipList<Axis> myRows))
                    throw new ArgumentOutOfRangeException(nameof(sheet));
                if (!Columns.TryGetValue(sheet, out SkipList<Axis> myColumns))
                    throw new ArgumentOutOfRangeException(nameof(sheet));

                // Moves the start to the nearest row at or after it. For example, with rows 5 and
                // 9, a start of 6 becomes 9.
                startRow = GetClosestRow(myRows, startRow, false, myRows.First.Index);
                // An end of -1 or 0 never ends the query here. With rows 5 and 9, a start of 6 and
                // an end of 7 give a start of 9, past the end, so there is no range.
                if (startRow > endRow && endRow > 0 || startRow == Int32.MaxValue)
                {
                    offset = Point.Empty;
                    address = String.Empty;
                    return false;
                }

                // Moves the end to the nearest row at or before it; -1 becomes the last row.
                endRow = GetClosestRow(myRows, endRow, true, myRows.Last.Index);

                var myFirstCell = ExcelReference.GetString(sheet, startRow, myColumns.First.Index, true, true);
                // Only the first cell carries the sheet name; the second half of the range has
                // none.
                var myLastCell = ExcelReference.GetString(String.Empty, endRow, myColumns.Last.Index, true, true);

                // Both parts are one less than the first used column and row. For example, a first
                // column of 3 and a start row of 5 give (2, 4).
                offset = new Point(myColumns.First.Index - 1, startRow - 1);
                address = myFirstCell + ":" + myLastCell;
                return true;
            }
        }

        /// <summary> Gets the last row for a Jet function in the given sheet. </summary>
        /// <returns> The last row for a Jet function in the sheet; throws if the sheet has no Jet functions. </returns>
        public Int32 GetLastJetFunctionRow(String sheet)
        {
            JetLogger.Instance.Log(() => sheet);

            using (Lock.EnterRead())
            {
                if (String.IsNullOrEmpty(sheet))
                    throw new ArgumentNullException(nameof(sheet));

                // Rows are sorted by Index, so Last holds the highest row.
                return Rows.TryGetValue(sheet, out SkipList<Axis> myAxes)
                    ? myAxes.Last.Index
                    : throw new ArgumentOutOfRangeException(nameof(sheet));
            }
        }

        /// <summary> Determines whether or not the given sheet has jet functions. </summary>
        public Boolean SheetHasJetFunctions(String sheet)
        {
            if (String.IsNullOrEmpty(sheet))
                throw new ArgumentNullException(nameof(sheet));

            // Presence of a row entry alone decides the answer, because emptied sheets are removed
            // from Rows.
            return Rows.ContainsKey(sheet);
        }

        /// <summary> Handles changes in the workbook structure by inserting new rows. </summary>
        private void InsertRows(String sheetName, Int32 row, Int32 count)
        {
            using (Lock.EnterWrite())
                if (Rows.TryGetValue(sheetName, out SkipList<Axis> myRows))
                    Insert(row, myRows, count);
        }

        /// <summary> Handles changes in the workbook structure by inserting new columns. </summary>
        private void InsertColumns(String sheetName, Int32 column, Int32 count)
        {
            using (Lock.EnterWrite())
                if (Columns.TryGetValue(sheetName, out SkipList<Axis> myColumns))
                    Insert(column, myColumns, count);
        }

        /// <summary> Handles changes in the workbook structure by inserting new rows or columns. </summary>
        private void Insert(Int32 index, SkipList<Axis> axes, Int32 count)
        {
            // Every axis in the sublist from index - 1 moves by count. Adding the same amount to
            // each keeps the sorted order, so the list needs no reordering. For example, inserting
            // 2 rows at row 10 turns row 12 into row 14.
            foreach (var myAxis in axes.GetSubList(new Axis(index - 1)))
                myAxis.Index += count;
        }

        /// <summary> Handles changes in the workbook structure by copying rows. </summary>
        private void CopyRows(String sheetName, Int32 row, Int32 region, Int32 count, Int32 excludeColumn)
        {
            JetLogger.Instance.Log(() => String.Format("Sheet: {0} Row: {1} Region: {2} Count: {3} ExcludeColumn: {4}", sheetName, row, region, count, excludeColumn));

            using (Lock.EnterWrite())
            {
                if (Rows.TryGetValue(sheetName, out var myRows) && Columns.TryGetValue(sheetName, out var myColumns))
                {
                    var myAxesToCopy = GetAxesTocopy(row, region, myRows);
                    CopyAxes(myRows, myColumns, myAxesToCopy, count, region, excludeColumn);
                }
            }
        }

        /// <summary> Handles changes in the workbook structure by copying columns. </summary>
        private void CopyColumns(String sheetName, Int32 column, Int32 region, Int32 count, Int32 excludeRow)
        {
            JetLogger.Instance.Log(() => String.Format("Sheet: {0} Column: {1} Region: {2} Count: {3} ExcludeColumn: {4}", sheetName, column, region, count, excludeRow));

            using (Lock.EnterWrite())
            {
                if (Rows.TryGetValue(sheetName, out var myRows) && Columns.TryGetValue(sheetName, out var myColumns))
                {
                    var myAxesToCopy = GetAxesTocopy(column, region, myColumns);
                    CopyAxes(myColumns, myRows, myAxesToCopy, count, region, excludeRow);
                }
            }
        }

        /// <summary> Gets the axes to copy. </summary>
        private List<Axis> GetAxesTocopy(Int32 index, Int32 region, SkipList<Axis> axes)
        {
            var myAxesToCopy = new List<Axis>();
            foreach (var myAxis in axes.GetSubList(new Axis(index - 1)))
            {
                // Collects source axes below index + region. For example, with index 10 and region
                // 3, collection stops at the first axis at 13 or beyond.
                if (myAxis.Index >= index + region)
                    break;
                myAxesToCopy.Add(myAxis);
            }
            return myAxesToCopy;
        }

        /// <summary> Copies the axes to the new location. </summary>
        private void CopyAxes(SkipList<Axis> axes, SkipList<Axis> otherAxes, List<Axis> axesToCopy, Int32 count, Int32 region, Int32 toExclude)
        {
            var myNewAxes = new List<Axis>(axesToCopy.Count * count);
            var i = 0;
            // The post-increment makes i run from 1 to count inside the loop, so the first copy
            // lands one region after the source and never on top of it.
            while (i++ < count)
            {
                for (var j = 0; j < axesToCopy.Count; j++)
                {
                    var myAxis = axesToCopy[j];
                    // The exclusion applies only to the first axis in the copied block. Every
                    // other axis is cloned with all of its cells.
                    var myExclusion = j == 0 ? toExclude : -1;
                    // Each copy is shifted by a whole number of regions. For example, rows 10 and
                    // 12 copied with region 3 and count 2 become rows 13 and 15, then 16 and 18.
                    var myNewIndex = myAxis.Index + i * region;
                    var myNewAxis = myAxis.Clone(myNewIndex, myExclusion, true);
                    myNewAxes.Add(myNewAxis);
                }
            }
            axes.AddRange(myNewAxes.ToArray(), true);
        }

        /// <summary> Handles changes in the workbook structure by copying a sheet. </summary>
        private void CopySheet(String sheetName, String[] newSheetNames, Point excludeCell)
        {
            JetLogger.Instance.Log(() => sheetName);

            using (Lock.EnterWrite())
            {
                foreach (var myNewSheetName in newSheetNames)
                {
                    var myNewColumns = new SkipList<Axis>();
                    var myNewRows = new List<Axis>();

                    if (Rows.TryGetValue(sheetName, out SkipList<Axis> myRows))
                    {
                        foreach (var myRow in myRows)
                        {
                            // excludeCell holds the column in X and the row in Y. Only the row equal
                            // to Y drops a cell, the one in column X.
                            var myExclusion = myRow.Index == excludeCell.Y ? excludeCell.X : -1;
                            var myNewRow = myRow.Clone(myRow.Index, myExclusion, false);
                            // A row whose only cell was excluded is left out entirely.
                            if (myNewRow.Cells.Count <= 0)
                                continue;

                            myNewRows.Add(myNewRow);

                            foreach (var myCell in myNewRow.Cells)
                            {
                                // The cloned cell still points at the source sheet's column. Here it
                                // is re-pointed to this sheet's column axis for the same index, and
                                // that axis is shared by every cell in that column.
                                myCell.Column = myNewColumns.Add(new Axis(myCell.Column.Index));
                                myCell.Column.Cells.Add(myCell);
                            }
                        }
                    }

                    // A copied sheet with no remaining cells gets no entry, so it reports no Jet
                    // functions.
                    if (myNewRows.Count > 0)
                    {
                        var myAxes = new SkipList<Axis>();
                        myAxes.AddRange(myNewRows.ToArray(), true);
                        Rows.Add(myNewSheetName, myAxes);
                        Columns.Add(myNewSheetName, myNewColumns);
                    }
                }
            }
        }

        /// <summary> Handles changes in the workbook structure by changing the name of a sheet. </summary>
        private void ChangeSheetName(String oldName, String newName)
        {
            // A rename moves the same lists under the new key. Rows and columns are moved
            // independently.
            using (Lock.EnterWrite())
            {
                if (Rows.TryGetValue(oldName, out SkipList<Axis> myRows))
                {
                    Rows.Remove(oldName);
                    Rows.Add(newName, myRows);
                }

                if (Columns.TryGetValue(oldName, out SkipList<Axis> myColumns))
                {
                    Columns.Remove(oldName);
                    Columns.Add(newName, myColumns);
                }
            }
        }

        /// <summary> Gets the closest row. </summary>
        private Int32 GetClosestRow(SkipList<Axis> rows, Int32 row, Boolean closestBefore, Int32 defaultValue)
        {
            // On an exact match the row is kept as given. Otherwise Search supplies the nearest
            // neighbour in the requested direction. When there is no later row, Int32.MaxValue is
            // used, which makes the caller's start-after-end check fail the query.
            if (row != -1 && !rows.Search(new Axis(row), closestBefore, out var myAxis))
            {
                if (myAxis == null && !closestBefore)
                    row = Int32.MaxValue;
                else
                    row = myAxis?.Index ?? defaultValue;
            }
            // A row of -1 means no bound, so the first or last row is used instead.
            if (row == -1)
                row = defaultValue;
            return row;
        }

        /// <summary> Removes all the cells from a row. </summary>
        private void RemoveRowCells(String sheetName, IEnumerable<CellKey> cells)
        {
            var myComparer = CellKeyComparer.SortByRow;
            // Sorting groups the keys of one row together, so each row is searched once with all
            // of its columns.
            var myOrderedCells = cells.OrderBy(c => c, myComparer);
            // No flush happens before the first group because the pending list starts empty, even
            // when the first key is row 0.
            var myLastRow = 0;
            var myCellsToRemove = new List<Int32>();

            foreach (var myCellToRemove in myOrderedCells)
            {
                if (myCellToRemove.Row != myLastRow)
                {
                    if (myCellsToRemove.Count > 0)
                        RemoveRowCells(sheetName, myLastRow, myCellsToRemove);
                    myLastRow = myCellToRemove.Row;
                    myCellsToRemove.Clear();
                }
                myCellsToRemove.Add(myCellToRemove.Column);
            }

            if (myCellsToRemove.Count > 0)
                RemoveRowCells(sheetName, myLastRow, myCellsToRemove);
        }

        /// <summary> Removes all the cells from a single row. </summary>
        private void RemoveRowCells(String sheetName, Int32 row, List<Int32> columns)
        {
            if (Rows.TryGetValue(sheetName, out var myRows) && myRows.Search(new Axis(row), false, out var myRow))
            {
                // Walks the row's cells, removing each whose column is requested. After a match,
                // j-- keeps j on the cell that slid into the removed slot, and i counts the cells
                // removed so far.
                for (int i = 0, j = 0; j < myRow.Cells.Count && i < columns.Count; j++)
                {
                    if (columns.Contains(myRow.Cells[j].Column.Index))
                    {
                        myRow.Cells.RemoveAt(j--);
                        i++;
                    }
                }
                // Empty rows are dropped, and a sheet with no rows left loses its key, so
                // HasFunctions and SheetHasJetFunctions stop reporting it.
                if (myRow.Cells.Count == 0)
                {
                    myRows.Remove(myRow);
                    if (myRows.Count == 0)
                        Rows.Remove(sheetName);
                }
            }
        }

        /// <summary> Removes all the cells from a column. </summary>
        private void RemoveColumnCells(String sheetName, IEnumerable<CellKey> cells)
        {
            var myComparer = CellKeyComparer.SortByColumn;
            // Sorting groups the keys of one column together, so each column is searched once.
            var myOrderedCells = cells.OrderBy(c => c, myComparer);
            var myLastColumn = 0;
            var myCellsToRemove = new List<Int32>();

            foreach (var myCellToRemove in myOrderedCells)
            {
                if (myCellToRemove.Column != myLastColumn)
                {
                    if (myCellsToRemove.Count > 0)
                        RemoveColumnCells(sheetName, myLastColumn, myCellsToRemove);
                    myLastColumn = myCellToRemove.Column;
                    myCellsToRemove.Clear();
                }
                myCellsToRemove.Add(myCellToRemove.Row);
            }

            if (myCellsToRemove.Count > 0)
                RemoveColumnCells(sheetName, myLastColumn, myCellsToRemove);
        }

        /// <summary> Removes all the cells from a single column. </summary>
        private void RemoveColumnCells(String sheetName, Int32 column, List<Int32> rows)
        {
            if (Columns.TryGetValue(sheetName, out var myColumns) && myColumns.Search(new Axis(column), false, out var myColumn))
            {
                // Same walk as for rows, matching on row index within this column.
                for (int i = 0, j = 0; j < myColumn.Cells.Count && i < rows.Count; j++)
                {
                    if (rows.Contains(myColumn.Cells[j].Row.Index))
                    {
                        myColumn.Cells.RemoveAt(j--);
                        i++;
                    }
                }
                // Empty columns are dropped, and the sheet's column entry goes when none are left.
                if (myColumn.Cells.Count == 0)
                {
                    myColumns.Remove(myColumn);
                    if (myColumns.Count == 0)
                        Columns.Remove(sheetName);
                }
            }
        }


        #region IDisposable Properties & Methods

        private Boolean Disposed { get; set; }

        /// <summary> Performs application-defined tasks associated with freeing, releasing,
        ///   or resetting unmanaged and managed resources. </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <overloads> Performs application-defined tasks associated with freeing, releasing,
        ///   or resetting unmanaged and managed resources. </overloads>
        /// <summary> Performs application-defined tasks associated with freeing, releasing,
        ///   or resetting managed and unmanaged resources. </summary>
        /// <param name="disposing">If <see langword="true" /> then called from Dispose; otherwise called from the destructor.</param>
        protected void Dispose(Boolean disposing)
        {
            // Later calls do nothing once the object is disposed.
            if (!Disposed)
            {
                if (disposing)
                {
                    Clear();

                    // Handlers are unregistered per notification for this instance, matching the
                    // six registrations in the constructor.
                    Mediator.Instance.UnregisterAction(MediatorNotifications.InsertRows, this);
                    Mediator.Instance.UnregisterAction(MediatorNotifications.InsertColumns, this);
                    Mediator.Instance.UnregisterAction(MediatorNotifications.CopyRows, this);
                    Mediator.Instance.UnregisterAction(MediatorNotifications.CopyColumns, this);
                    Mediator.Instance.UnregisterAction(MediatorNotifications.CopySheet, this);
                    Mediator.Instance.UnregisterAction(MediatorNotifications.ChangeSheetName, this);
                }
                Disposed = true;
            }
        }

        #endregion
    }
}
