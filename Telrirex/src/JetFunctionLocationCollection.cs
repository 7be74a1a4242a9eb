using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Telrirex.BatchExecution;
using GartaDex;

namespace Telrirex
{
    /// <summary>
    /// Implementation of a very specific sparse matrix which tracks
    /// the location of every called Jet function in the Excel report.
    /// This provides a very fast way to find out where the Jet
    /// functions are located. This way instead of walking through
    /// the whole spreadsheet to find <em>every</em> function call,
    /// we can just walk this matrix (which can be orders of magnitude
    /// smaller than the whole spreadsheet in this case).
    /// </summary>
    class JetFunctionLocationCollection: IDisposable
    {
        /// <summary>
        /// Represents a Wolverine Excel axis which can be either
        /// a row or a column in a spreadsheet.
        /// </summary>
        class Axis: IComparable<Axis>
        {
            /// <summary>
            /// Two axes compare equal when their indices match, so a new Axis(index) can serve as a
            /// probe when searching or slicing a list. Cells is created on first use.
            /// </summary>
            List<Cell> myCells;

            #region Properties

            /// <summary>
            /// Gets and sets the index of this axis row or column.
            /// </summary>
            public int Index { get; set; }

            /// <summary>
            /// Gets a list of cells that involve this row or column.
            /// If the axis represents a row, the cells are columns.
            /// Else, the axis represents a column and the cells are rows.
            /// This acts as snake ladders to complete the matrix.
            /// </summary>
            public List<Cell> Cells => myCells ?? (myCells = new List<Cell>());
            #endregion

            public Axis(int index)
            {
                Index = index;
            }

            #region Publics

            /// <summary>
            /// Makes a clone of this Axis, shifts it to new index and excludes a cell.
            /// </summary>
            /// <param name="index">index of the cloned axis.</param>
            /// <param name="exclude">cell to be excluded from the copy.</param>
            /// <param name="addCloneCellsToOtherAxis">determines if the clone cells should be contained
            /// as part of the other axis.</param>
            /// <remarks>For example copying row 1 with cells on columns 1-5, would result in row 1
            /// with cells on columns 1-5 and row 2 with cells on columns 1-5.</remarks>
            public Axis Clone(int index, int exclude, bool addCloneCellsToOtherAxis)
            {
                // Example: row 1 with cells on columns 2 and 5, cloned to index 4 while excluding
                // column 5, gives row 4 with a single cell on column 2.
                var clone = new Axis(index);
                // An axis counts as a row when its first cell points back to it as Row. With no
                // cells the loop does nothing and the clone is empty.
                var parentRow = Cells.FirstOrDefault()?.Row == this;
                foreach (var cell in Cells)
                {
                    if ((parentRow && cell.Column.Index != exclude) ||
                        (!parentRow && cell.Row.Index != exclude))
                    {
                        // The copy shares the cross axis of its source cell; only its own side is
                        // the clone.
                        var copy = new Cell(parentRow? clone : cell.Row, parentRow? cell.Column : clone);
                        // With the flag off, copied cells are reachable only from the clone until
                        // the caller relinks them.
                        if (addCloneCellsToOtherAxis)
                        {
                            if (parentRow)
                            {
                                copy.Column.Cells.Add(copy);
                            }
                            else
                            {
                                copy.Row.Cells.Add(copy);
                            }
                        }
                        clone.Cells.Add(copy);
                    }
                }
                return clone;
            }

            /// <summary>
            /// Performs a compare by index with another Axis instance.
            /// </summary>
            /// <param name="other">other axis.</param>
            /// <returns>int with a negative value if this axis is before the other Axis,
            /// 0 if both axes are in the same index, or a positive value if this axes
            /// is after the other Axis.</returns>
            public int CompareTo(Axis other) => Index.CompareTo(other.Index);

            #endregion
        }

        /// <summary>
        /// Represents a cell found in an intersection an Axis in rows and in columns.
        /// </summary>
        class Cell
        {
            #region Properties

            public Axis Row { get; }
            /// <summary>
            /// Column is settable so a copied sheet can move its cells onto its own column axes.
            /// Row is fixed at creation.
            /// </summary>
            public Axis Column { get; set; }

            #endregion

            public Cell(Axis row, Axis column)
            {
                Row = row;
                Column = column;
            }
        }

        /// <summary>
        /// Per sheet, keyed case-insensitively in the current culture, these hold the row axes and
        /// the column axes of the same cells.
        /// </summary>
        LargeDictionary<string, SkipList<Axis>> myRows;
        LargeDictionary<string, SkipList<Axis>> myColumns;

        #region Properties

        /// <summary>
        /// Gets the sheet names that have wolverine functions.
        /// </summary>
        public IEnumerable<string> SheetNames
        {
            get
            {
                using (Lock.EnterRead())
                {
                    return Rows.Keys;
                }
            }
        }

        /// <summary>
        /// Gets the bool indicating if the collection has functions.
        /// </summary>
        public bool HasFunctions
        {
            get
            {
                using (Lock.EnterRead())
                {
                    // This counts sheets that have at least one row axis.
                    return Rows.Count > 0;
                }
            }
        }

        /// <summary>
        /// We need rows structured by row index.
        /// </summary>
        LargeDictionary<string, SkipList<Axis>> Rows => myRows ?? (myRows = new LargeDictionary<string, SkipList<Axis>>(StringComparer.CurrentCultureIgnoreCase));

        /// <summary>
        /// We need columns structured by column index.
        /// </summary>
        LargeDictionary<string, SkipList<Axis>> Columns => myColumns ?? (myColumns = new LargeDictionary<string, SkipList<Axis>>(StringComparer.CurrentCultureIgnoreCase));

        /// <summary>
        /// Gets a read write lock to making this thread safe.
        /// </summary>
        ReadWriteLock Lock { get; } = new ReadWriteLock();
        #endregion

        public JetFunctionLocationCollection()
        {
            JetLogger.Instance.Log();
            // Handlers stay registered until Dispose unregisters them for this instance.
            Mediator.Instance.RegisterAction(MediatorNotifications.InsertedRows, new Action<string, int, int>(InsertRows));
            Mediator.Instance.RegisterAction(MediatorNotifications.InsertedColumns, new Action<string, int, int>(InsertColumns));
            Mediator.Instance.RegisterAction(MediatorNotifications.CopiedRows, new Action<string, int, int, int, int>(CopyRows));
            Mediator.Instance.RegisterAction(MediatorNotifications.CopiedColumns, new Action<string, int, int, int, int>(CopyColumns));
            Mediator.Instance.RegisterAction(MediatorNotifications.CopiedSheet, new Action<string, string[], Point>(CopySheet));
            Mediator.Instance.RegisterAction(MediatorNotifications.ChangedSheetName, new Action<string, string>(ChangeSheetName));
        }


        #region Publics

        /// <summary>
        /// Adds an address cell value to the collection.
        /// </summary>
        /// <param name="address">case insensitive address cell e.g. "Sheet1!A1".</param>
        public void Add(string address)
        {
            JetLogger.Instance.Log(() => address);
            using (Lock.EnterWrite())
            {
                // An empty or unparsable address is ignored, whereas the other overload throws on
                // an empty sheet name. Start.Y is taken as the row and Start.X as the column.
                if (!string.IsNullOrEmpty(address) && ExcelReference.ParseString(address, out string sheetName, out Location location, out AddressMode _))
                {
                    Add(sheetName, location.Start.Y, location.Start.X);
                }
            }
        }

        /// <summary>
        /// Adds a Sheet, Row, Column index tuple to the collection.
        /// </summary>
        /// <param name="sheetName">name of the sheet the jet function is in.</param>
        /// <param name="row">zero based index of the row the jet function is in.</param>
        /// <param name="column">zero based index of the column the jet function is in.</param>
        public void Add(string sheetName, int row, int column)
        {
            if(string.IsNullOrEmpty(sheetName))
            {
                throw new ArgumentNullException(nameof(sheetName));
            }
            using (Lock.EnterWrite())
            {
                // A sheet gets its row list and column list together.
                var rows = Rows.TryAdd(sheetName, () => new SkipList<Axis>(-1));
                var columns = Columns.TryAdd(sheetName, () => new SkipList<Axis>(-1));

                var rowIndex = rows.Add(new Axis(row));
                var columnIndex = columns.Add(new Axis(column));

                // The cell is linked into the axes the lists return, one in each list, so it can
                // be reached from its row and from its column.
                var cell = new Cell(rowIndex, columnIndex);
                rowIndex.Cells.Add(cell);
                columnIndex.Cells.Add(cell);
            }
        }

        /// <summary>
        /// Removes cells from a sheet.
        /// </summary>
        /// <param name="sheetName">sheet the cells are on.</param>
        /// <param name="cells">cells to remove.</param>
        public void RemoveCells(string sheetName, IEnumerable<CellKey> cells)
        {
            if (string.IsNullOrEmpty(sheetName))
            {
                throw new ArgumentNullException(nameof(sheetName));
            }
            if(cells == null)
            {
                throw new ArgumentNullException(nameof(cells));
            }
            using (Lock.EnterWrite())
            {
                // Each cell sits in both a row list and a column list, so both passes run under
                // one write lock to keep the two views matching.
                RemoveRowCells(sheetName, cells);
                RemoveColumnCells(sheetName, cells);
            }
        }

        /// <summary>
        /// Clears all the Jet functions from this collection.
        /// </summary>
        public void Clear()
        {
            JetLogger.Instance.Log();
            using(Lock.EnterWrite())
            {
                Rows.Clear();
                Columns.Clear();
            }
        }

        /// <summary>
        /// Gets all <em>unique</em> locations where Jet functions are in the report.
        /// </summary>
        /// <param name="sheet">sheet name to get funtion locations from.</param>
        /// <param name="startRow">zero based index of the first row to search for functions from.</param>
        /// <param name="endRow">zero based index of the last row to search for functions until.</param>
        public IEnumerable<Point> GetJetFunctionLocations(string sheet, int startRow = -1, int endRow = -1)
        {
            JetLogger.Instance.Log();
            // The iterator body, including the lock, runs only once enumeration starts. Argument
            // errors surface then, and the read lock is held until enumeration ends or the
            // enumerator is disposed.
            using (Lock.EnterRead())
            {
                if (string.IsNullOrEmpty(sheet))
                {
                    throw new ArgumentNullException(nameof(sheet));
                }
                if (!Rows.TryGetValue(sheet, out var rows))
                {
                    throw new ArgumentOutOfRangeException(nameof(sheet));
                }

                if (startRow == -1)
                {
                    foreach (var row in rows)
                    {
                        foreach (var column in row.Cells)
                        {
                            // Points carry the column in X and the row in Y.
                            yield return new Point(column.Column.Index, column.Row.Index);
                        }
                    }
                }
                else
                {
                    // Any startRow other than -1 restricts the walk to the row axes between the
                    // two probes.
                    foreach (var row in rows.GetSubList(new Axis(startRow), new Axis(endRow)))
                    {
                        foreach (var column in row.Cells)
                        {
                            yield return new Point(column.Column.Index, column.Row.Index);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the address of the used range that searching for formulas.
        /// </summary>
        /// <param name="sheet">sheet name.</param>
        /// <param name="startRow">where to start, zero based index of the first row.</param>
        /// <param name="endRow">where to stop, zero based index of the last row.</param>
        /// <param name="offset">offset determined by the closest row start and colum start.</param>
        /// <param name="address">address of the range.</param>
        /// <returns>returns true of a range that smaller the entire sheet exists for this sheet.</returns>
        public bool TryGetJetUsedRangeAddress(string sheet, int startRow, int endRow, out Point offset, out string address)
        {
            JetLogger.Instance.Log(() => sheet);
            using (Lock.EnterRead())
            {
                if (string.IsNullOrEmpty(sheet))
                {
                    throw new ArgumentNullException(nameof(sheet));
                }
                if (!Rows.TryGetValue(sheet, out var rows))
                {
                    throw new ArgumentOutOfRangeException(nameof(sheet));
                }
                if (!Columns.TryGetValue(sheet, out var columns))
                {
                    throw new ArgumentOutOfRangeException(nameof(sheet));
                }

                // A startRow of -1 means the first function row. Any other value snaps to a
                // function row found with closestBefore false.
                startRow = GetClosestRow(rows, startRow, false, rows.First.Index);
                // An endRow of -1 skips the order check and is resolved below, where -1 means the
                // last function row.
                if (startRow == int.MaxValue || (startRow > endRow && endRow >= 0))
                {
                    offset = Point.Empty;
                    address = string.Empty;
                    return false;
                }

                endRow = GetClosestRow(rows, endRow, true, rows.Last.Index);

                // The range always spans from the sheet's first to its last function column,
                // whatever rows are chosen. Example: columns 2 to 7 with rows resolved to 4 and 10
                // give row 4, column 2 to row 10, column 7, and an offset of (1, 3).
                var start = ExcelReference.GetString(sheet, startRow, columns.First.Index, true, true);
                var end = ExcelReference.GetString(string.Empty, endRow, columns.Last.Index, true, true);

                // The offset is one less than the start column and the start row, with X for the
                // column and Y for the row.
                offset = new Point(columns.First.Index - 1, startRow - 1);
                address = start + ":" + end;

                return true;
            }
        }

        /// <summary>
        /// Gets the last row in the sheet that has a Jet function.
        /// </summary>
        /// <param name="sheet">sheet name.</param>
        /// <returns>the last row index or -1 if no functions were found in the sheet.</returns>
        public int GetLastJetFunctionRow(string sheet)
        {
            JetLogger.Instance.Log(() => sheet);
            using (Lock.EnterRead())
            {
                if (string.IsNullOrEmpty(sheet))
                {
                    throw new ArgumentNullException(nameof(sheet));
                }
                if (!Rows.TryGetValue(sheet, out var rows))
                {
                    throw new ArgumentOutOfRangeException(nameof(sheet));
                }

                // A sheet with no entry throws rather than returning -1. Row entries are removed
                // once a sheet's last row goes.
                return rows.Last.Index;
            }
        }

        /// <summary>
        /// Checks if the sheet has any Jet functions.
        /// </summary>
        public bool SheetHasJetFunctions(string sheet)
        {
            if (string.IsNullOrEmpty(sheet))
            {
                throw new ArgumentNullException(nameof(sheet));
            }
            return Rows.ContainsKey(sheet);
        }

        #endregion

        #region Mediator Handlers

        /// <summary>
        /// Updates rows after they were inserted on a sheet.
        /// </summary>
        /// <param name="sheetName">sheet where the rows were inserted.</param>
        /// <param name="row">index where the rows were inserted.</param>
        /// <param name="count">amount of rows inserted.</param>
        void InsertRows(string sheetName, int row, int count)
        {
            if (Rows.TryGetValue(sheetName, out var rows))
            {
                // Only the row list moves. Column axes keep their indices because an inserted row
                // changes no column.
                Insert(row, rows, count);
            }
        }

        /// <summary>
        /// Updates columns after they were inserted on a sheet.
        /// </summary>
        /// <param name="sheetName">sheet where the columns were inserted.</param>
        /// <param name="column">index where the columns were inserted.</param>
        /// <param name="count">amount of columns inserted.</param>
        void InsertColumns(string sheetName, int column, int count)
        {
            if (Columns.TryGetValue(sheetName, out var columns))
            {
                Insert(column, columns, count);
            }
        }

        /// <summary>
        /// Updates axes indices after they were duplicated and shifted.
        /// </summary>
        /// <param name="index">axis index where the axes were inserted.</param>
        /// <param name="axes">list.</param>
        /// <param name="count">amount of axis inserted.</param>
        void Insert(int index, SkipList<Axis> axes, int count)
        {
            // Every axis from this point on moves by the same count, so the list order stays valid
            // without reinsertion. Cells hold the axis objects themselves, so each cell follows
            // its axis.
            foreach (var axis in axes.GetSubList(new Axis(index - 1)))
            {
                axis.Index += count;
            }
        }

        /// <summary>
        /// Duplicates rows in a sheet.
        /// </summary>
        /// <param name="sheetName">name of the sheet to insert rows on.</param>
        /// <param name="row">index to insert the copies.</param>
        /// <param name="region">amount of rows per region.</param>
        /// <param name="count">amount of region copies.</param>
        /// <param name="excludeColumn">column index to exclude from the original row. This is
        /// done to avoid messing the sheet when multiple replications hit the same row and
        /// it is the logic used for merged regions.</param>
        void CopyRows(string sheetName, int row, int region, int count, int excludeColumn)
        {
            JetLogger.Instance.Log(() => $"Sheet: {sheetName} Row: {row} Region: {region} Count: {count} ExcludeColumn: {excludeColumn}");
            if (Rows.TryGetValue(sheetName, out var rows) &&
                Columns.TryGetValue(sheetName, out var columns))
            {
                // Notifications for a sheet without functions are ignored.
                var rowsToCopy = GetAxesTocopy(row, region, rows);
                CopyAxes(rows, columns, rowsToCopy, count, region, excludeColumn);
            }
        }

        /// <summary>
        /// Duplicates columns in a sheet.
        /// </summary>
        /// <param name="sheetName">name of the sheet to insert columns on.</param>
        /// <param name="column">index to insert the copies.</param>
        /// <param name="region">amount of columns per region.</param>
        /// <param name="count">amount of region copies.</param>
        /// <param name="excludeRow">row index to exclude from the original column. This is
        /// done to avoid messing the sheet when multiple replications hit the same column and
        /// it is the logic used for merged regions.</param>
        void CopyColumns(string sheetName, int column, int region, int count, int excludeRow)
        {
            JetLogger.Instance.Log(() => $"Sheet: {sheetName} Column: {column} Region: {region} Count: {count} ExcludeColumn: {excludeRow}");
            if (Rows.TryGetValue(sheetName, out var rows) &&
                Columns.TryGetValue(sheetName, out var columns))
            {
                var rowsToCopy = GetAxesTocopy(column, region, columns);
                CopyAxes(columns, rows, rowsToCopy, count, region, excludeRow);
            }
        }

        /// <summary>
        /// Selects the axes witin a region.
        /// </summary>
        /// <param name="index">zero based axis index (rows or column) to start the copy at.</param>
        /// <param name="region">amount of axes to take.</param>
        /// <param name="axes">axes collection.</param>
        /// <returns>list of axes to copy.</returns>
        List<Axis> GetAxesTocopy(int index, int region, SkipList<Axis> axes)
        {
            var rowsToCopy = new List<Axis>();
            foreach (var currentRow in axes.GetSubList(new Axis(index - 1)))
            {
                // Axes arrive in index order, so the first one past the region ends the walk.
                // Example: index 4 with region 3 keeps axes 4 to 6.
                if (currentRow.Index >= index + region)
                {
                    break;
                }
                rowsToCopy.Add(currentRow);
            }
            return rowsToCopy;
        }

        /// <summary>
        /// Copies cells in an existing Axis and adds the cells to another Axis.
        /// </summary>
        /// <param name="axes">axes where the cells are to be added.</param>
        /// <param name="otherAxes">other axes where the cells are cells are included in.</param>
        /// <param name="axesToCopy">axes within a region to copy the cells from.</param>
        /// <param name="count">amount of repetitions.</param>
        /// <param name="region">amount of axes to copy.</param>
        /// <param name="toExclude">row or column to be excluded from the copy when the target axis contains a jet replication.</param>
        void CopyAxes(SkipList<Axis> axes, SkipList<Axis> otherAxes, List<Axis> axesToCopy, int count, int region, int toExclude)
        {
            var allCopiedAxes = new List<Axis>(axesToCopy.Count * count);
            var i = 0;
            // i is incremented before the body runs, so it takes the values 1 to count and the
            // first copy lands one region after its source. Example: region 3 with axes at 4 and 6
            // and count 2 gives copies at 7 and 9, then at 10 and 12.
            while (i++ < count)
            {
                for (var j = 0; j < axesToCopy.Count; j++)
                {
                    var rowToCopy = axesToCopy[j];
                    // Only the first axis found in the region drops the excluded cell. That axis
                    // is at the start index only when that row or column holds a function.
                    var exclude = j == 0? toExclude : -1;
                    var offset = rowToCopy.Index + (i * region);
                    // The clones share the cross axes of their source. Passing true links each
                    // copied cell into those cross axes, so it is reachable from both directions.
                    var copiedAxis = rowToCopy.Clone(offset, exclude, true);
                    allCopiedAxes.Add(copiedAxis);
                }
            }
            // All clones are inserted in one call, after every offset has been computed from the
            // source indices.
            axes.AddRange(allCopiedAxes.ToArray(), true);
        }

        /// <summary>
        /// Copies a sheet along with the functions it contains.
        /// </summary>
        /// <param name="sheetName">sheet with functions to copy.</param>
        /// <param name="newSheetNames">replica names.</param>
        /// <param name="excludeCell">cell to exclude from the copy.</param>
        void CopySheet(string sheetName, string[] newSheetNames, Point excludeCell)
        {
            JetLogger.Instance.Log(() => sheetName);
            // The source is looked up again for each name, so every replica is built from the same
            // source sheet. An unknown source adds nothing.
            foreach (var newSheetName in newSheetNames)
            {
                var columns = new SkipList<Axis>(-1);
                var clonedRows = new List<Axis>();
                if (Rows.TryGetValue(sheetName, out var rows))
                {
                    foreach (var axis in rows)
                    {
                        // excludeCell holds the column in X and the row in Y, so at most one cell,
                        // on one row, is left out.
                        var exclude = axis.Index == excludeCell.Y? excludeCell.X : -1;
                        // Clones keep their row index, and false leaves the source sheet's column
                        // axes untouched. The loop below relinks each cloned cell to the new
                        // sheet's own columns.
                        var clonedAxis = axis.Clone(axis.Index, exclude, false);
                        if (clonedAxis.Cells.Count > 0)
                        {
                            clonedRows.Add(clonedAxis);
                            foreach (var cell in clonedAxis.Cells)
                            {
                                // Each cloned cell is moved onto the axis held by the new sheet's
                                // column list.
                                cell.Column = columns.Add(new Axis(cell.Column.Index));
                                cell.Column.Cells.Add(cell);
                            }
                        }
                    }
                }
                // A replica that ends up with no cells gets no entry, so it never reports
                // functions.
                if (clonedRows.Count > 0)
                {
                    var skipList = new SkipList<Axis>(-1);
                    skipList.AddRange(clonedRows.ToArray(), true);
                    Rows.Add(newSheetName, skipList);
                    Columns.Add(newSheetName, columns);
                }
            }
        }

        /// <summary>
        /// Changes the sheet name key in the collection.
        /// </summary>
        /// <param name="oldName">previous sheet name.</param>
        /// <param name="newName">new sheet name.</param>
        void ChangeSheetName(string oldName, string newName)
        {
            // Move row axes to the new key.
            if (Rows.TryGetValue(oldName, out var rows))
            {
                // Removing before adding means the new key is never added while the old one is
                // still present. The case-insensitive comparer may treat the two names as equal.
                Rows.Remove(oldName);
                Rows.Add(newName, rows);
            }
            // Move column axes to the new key.
            if (Columns.TryGetValue(oldName, out var columns))
            {
                Columns.Remove(oldName);
                Columns.Add(newName, columns);
            }
        }
        #endregion

        #region Privates

        /// <summary>
        /// Gets a row number from a list of rows.
        /// </summary>
        /// <param name="rows">list of rows to lookup in.</param>
        /// <param name="row">row to find (zero based index).</param>
        /// <param name="defaultValue">value to return if the row is -1.</param>
        /// <returns>row number or default value if the row is -1.</returns>
        int GetClosestRow(SkipList<Axis> rows, int row, bool closestBefore, int defaultValue)
        {
            // A row of -1 falls through to defaultValue. Any other row is kept when an axis with
            // that index exists; otherwise it is replaced by the neighbour that Search returns for
            // the chosen direction.
            if (row != -1 && 
                !rows.Search(new Axis(row), closestBefore, out var lower))
            {
                // With no neighbour on a forward search, the row lies past the last function row.
                // int.MaxValue then makes the caller return false.
                if(lower == null && !closestBefore)
                {
                    // We are outside the spreadsheet, so
                    // we add the end of the spreadsheet
                    row = int.MaxValue; 
                }
                else
                row = lower.Index;
            }
            if (row == -1)
            {
                row = defaultValue;
            }
            return row;
        }

        /// <summary>
        /// Removes cells from the rows collection.
        /// </summary>
        /// <param name="sheetName">sheet where tho cells are located.</param>
        /// <param name="cells">cells to remove.</param>
        void RemoveRowCells(string sheetName, IEnumerable<CellKey> cells)
        {
            var currentRow = 0;
            var columns = new List<int>();
            // Sorting groups the keys by row so each row axis is looked up once. A group is
            // flushed when the row changes and once more after the loop.
            foreach (var cell in cells.OrderBy(c => c, CellKeyComparer.SortByRow))
            {
                if (cell.Row != currentRow)
                {
                    // The row changed
                    if (columns.Count > 0)
                    {
                        RemoveRowCells(sheetName, currentRow, columns);
                    }
                    currentRow = cell.Row;
                    columns.Clear();
                }
                columns.Add(cell.Column);
            }
            if (columns.Count > 0)
            {
                RemoveRowCells(sheetName, currentRow, columns);
            }
        }

        /// <summary>
        /// Removes the cells from a row.
        /// </summary>
        /// <param name="sheetName">sheet to remove from.</param>
        /// <param name="row">row to remove from.</param>
        /// <param name="columns">columns to remove.</param>
        void RemoveRowCells(string sheetName, int row, List<int> columns)
        {
            if (Rows.TryGetValue(sheetName, out var rows) &&
                rows.Search(new Axis(row), false, out var axis))
            {
                // We remove the selected cells, here axis represents a row.
                for (int i = 0, j = 0; j < axis.Cells.Count && i < columns.Count; j++)
                {
                    if (columns.Contains(axis.Cells[j].Column.Index))
                    {
                        // Step j back so the cell that shifted into this slot is examined on the
                        // next pass.
                        axis.Cells.RemoveAt(j--);
                        i++;
                    }
                }

                // This row could be empty, if that is the case it must be removed.
                if (axis.Cells.Count == 0)
                {
                    // Dropping the sheet key with its last row keeps HasFunctions and SheetNames
                    // limited to sheets that still hold functions.
                    rows.Remove(axis);
                    if (rows.Count == 0)
                    {
                        Rows.Remove(sheetName);
                    }
                }
            }
        }

        /// <summary>
        /// Removes cells from the columns collection.
        /// </summary>
        /// <param name="sheetName">sheet where tho cells are located.</param>
        /// <param name="cells">cells to remove.</param>
        void RemoveColumnCells(string sheetName, IEnumerable<CellKey> cells)
        {
            var currentColumn = 0;
            var rows = new List<int>();
            foreach (var cell in cells.OrderBy(c => c, CellKeyComparer.SortByColumn))
            {
                if (cell.Column != currentColumn)
                {
                    // The column changed
                    if (rows.Count > 0)
                    {
                        RemoveColumnCells(sheetName, currentColumn, rows);
                    }
                    currentColumn = cell.Column;
                    rows.Clear();
                }
                rows.Add(cell.Row);
            }
            if (rows.Count > 0)
            {
                RemoveColumnCells(sheetName, currentColumn, rows);
            }
        }

        /// <summary>
        /// Removes the cells from a column.
        /// </summary>
        /// <param name="sheetName">sheet to remove from.</param>
        /// <param name="column">column to remove from.</param>
        /// <param name="rows">rows to remove.</param>
        void RemoveColumnCells(string sheetName, int column, List<int> rows)
        {
            if (Columns.TryGetValue(sheetName, out var columns) &&
                columns.Search(new Axis(column), false, out var axis))
            {
                // We remove the selected cells, here axis represents a column.
                for (int i = 0, j = 0; j < axis.Cells.Count && i < rows.Count; j++)
                {
                    if (rows.Contains(axis.Cells[j].Row.Index))
                    {
                        axis.Cells.RemoveAt(j--);
                        i++;
                    }
                }

                // This column could be empty, if that is the case it must be removed.
                if (axis.Cells.Count == 0)
                {
                    columns.Remove(axis);
                    if (columns.Count == 0)
                    {
                        // Column keys are dropped here, separately from row keys, by the column
                        // pass of RemoveCells.
                        Columns.Remove(sheetName);
                    }
                }
            }
        }
        #endregion

        #region Dispose fields and methods

        // Flag: Has Dispose already been called?
        bool Disposed { get; set; }

        // Public implementation of Dispose pattern callable by consumers.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern.
        protected void Dispose(bool disposing)
        {
            // Only the first call clears the lists and unregisters the handlers; later calls
            // return here.
            if (Disposed) 
                return;

            if (disposing)
            {
                Clear();
                Mediator.Instance.UnregisterAction(MediatorNotifications.InsertedRows, this);
                Mediator.Instance.UnregisterAction(MediatorNotifications.InsertedColumns, this);
                Mediator.Instance.UnregisterAction(MediatorNotifications.CopiedRows, this);
                Mediator.Instance.UnregisterAction(MediatorNotifications.CopiedColumns, this);
                Mediator.Instance.UnregisterAction(MediatorNotifications.CopiedSheet, this);
                Mediator.Instance.UnregisterAction(MediatorNotifications.ChangedSheetName, this);
            }

            Disposed = true;
        }

        #endregion
    }
}
