/*
 * Stores values per cell, grouped by sheet name, with sheet names compared case-insensitively
 * under the current culture. Each sheet also has a rectangle that Add extends to include each cell
 * added to it. Both maps are created lazily and stay in step: a sheet enters both on its first Add
 * and leaves both when its last cell is removed, or on Clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GartaDex;

namespace Telrirex.BatchExecution
{
    internal class StaticCellDictionary<T>
    {
        #region Fields

        LargeDictionary<string, LargeDictionary<CellKey, T>> myCells;
        /// <summary>
        /// The rectangle is never shrunk when a cell is removed, so it can still cover removed
        /// cells until the sheet becomes empty.
        /// </summary>
        LargeDictionary<string, BoundingRectangle> myBoundingRectangles;

        #endregion

        #region Properties

        public IEnumerable<string> SheetNames
        {
            get { return Cells.Keys; }
        }

        public IEnumerable<KeyValuePair<CellKey, T>> Values
        {
            // Flattens all sheets into one sequence of cell and value pairs.
            get { return Cells.SelectMany(c => c.Value); }
        }

        public int Count
        {
            // Counts cells across all sheets, not sheets.
            get { return Cells.Sum(sheetCells => sheetCells.Value.Count); }
        }

        LargeDictionary<string, LargeDictionary<CellKey, T>> Cells
        {
            get { return myCells ?? (myCells = new LargeDictionary<string, LargeDictionary<CellKey, T>>(StringComparer.CurrentCultureIgnoreCase)); }
        }

        LargeDictionary<string, BoundingRectangle> BoundingRectangles
        {
            get { return myBoundingRectangles ?? (myBoundingRectangles = new LargeDictionary<string, BoundingRectangle>(StringComparer.CurrentCultureIgnoreCase)); }
        }

        #endregion

        #region Methods

        public void Add(CellKey key, T value)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            // The sheet's cell map is created on first use, and then the key is added to it.
            Cells.TryAdd(key.SheetName,
                () => new LargeDictionary<CellKey, T>(),
                sheetCells => sheetCells.Add(key, value));
            // A new rectangle is made for the sheet's first cell and is extended by this cell.
            BoundingRectangles.TryAdd(key.SheetName,
                () => new BoundingRectangle(),
                sheetRectangle => sheetRectangle.Enlarge(key.Row, key.Column));
        }

        public BoundingRectangle GetBoundingRectangle(string sheetName)
        {
            if (string.IsNullOrEmpty(sheetName))
            {
                throw new ArgumentNullException(nameof(sheetName));
            }
            if (BoundingRectangles.TryGetValue(sheetName, out BoundingRectangle rectangle))
            {
                return rectangle;
            }
            // An unknown sheet throws rather than yielding an empty rectangle.
            throw new ArgumentOutOfRangeException(nameof(sheetName));
        }

        public IEnumerable<CellKey> GetCells(string sheetName)
        {
            if (string.IsNullOrEmpty(sheetName))
            {
                throw new ArgumentNullException(nameof(sheetName));
            }
            // An unknown sheet yields an empty array instead of an exception.
            return Cells.ContainsKey(sheetName) ? Cells[sheetName].Keys : new CellKey[] { };
        }

        public T GetValue(CellKey key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            if (Cells.TryGetValue(key.SheetName, out LargeDictionary<CellKey, T> sheetCells) && sheetCells.TryGetValue(key, out T value))
            {
                return value;
            }
            // A missing key throws, so callers should only pass keys that were added.
            throw new ArgumentOutOfRangeException(nameof(key));
        }

        public bool ContainKey(CellKey key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            // Missing sheets and missing cells both give false.
            return Cells.TryGetValue(key.SheetName, out LargeDictionary<CellKey, T> sheetCells) && sheetCells.ContainsKey(key);
        }

        public void Remove(CellKey key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            if (Cells.TryGetValue(key.SheetName, out LargeDictionary<CellKey, T> sheetCells))
            {
                sheetCells.Remove(key);
                // Dropping an emptied sheet from both maps keeps SheetNames limited to sheets that
                // still have cells.
                if (sheetCells.Count == 0)
                {
                    Cells.Remove(key.SheetName);
                    BoundingRectangles.Remove(key.SheetName);
                }
            }
        }

        public void Clear()
        {
            Cells.Clear();
            BoundingRectangles.Clear();
        }

        #endregion
    }
}
