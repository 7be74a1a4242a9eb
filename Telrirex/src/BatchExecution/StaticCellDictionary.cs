/*
 * Stores values per cell, grouped by sheet name, and keeps a bounding rectangle for each sheet
 * beside them. Both dictionaries use StringComparer.CurrentCultureIgnoreCase, so sheet names that
 * differ only in case share one group. Add updates the cells and the rectangle together. Remove
 * drops both once a sheet's last cell is gone, which keeps the two sets of sheet names in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GartaDex;

namespace Telrirex.BatchExecution
{
  internal class StaticCellDictionary<T>
  {
    public IEnumerable<String> SheetNames
    {
      get { return Cells.Keys; }
    }

    public IEnumerable<KeyValuePair<CellKey, T>> Values
    {
      // Flattens all sheets into one sequence of cell and value pairs.
      get { return Cells.SelectMany(c => c.Value); }
    }

    public Int32 Count
    {
      get { return Cells.Sum(sheetCells => sheetCells.Value.Count); }
    }

    private LargeDictionary<String, LargeDictionary<CellKey, T>> Cells
    {
      get { return myCells ?? (myCells = new LargeDictionary<String, LargeDictionary<CellKey, T>>(StringComparer.CurrentCultureIgnoreCase)); }
    }

    private LargeDictionary<String, BoundingRectangle> BoundingRectangles
    {
      get { return myBoundingRectangles ?? (myBoundingRectangles = new LargeDictionary<String, BoundingRectangle>(StringComparer.CurrentCultureIgnoreCase)); }
    }

    public void Add(CellKey key, T value)
    {
      if (key == null)
      {
        throw new ArgumentNullException("key");
      }

      // TryAdd is passed a factory for a new per-sheet dictionary and an action that stores the
      // value. The next line enlarges the sheet's rectangle by the same cell's row and column.
      Cells.TryAdd(key.SheetName, () => new LargeDictionary<CellKey, T>(), sheetCells => sheetCells.Add(key, value));
      BoundingRectangles.TryAdd(key.SheetName, () => new BoundingRectangle(), sheetRectangle => sheetRectangle.Enlarge(key.Row, key.Column));
    }

    public BoundingRectangle GetBoundingRectangle(String sheetName)
    {
      if (String.IsNullOrEmpty(sheetName))
      {
        throw new ArgumentNullException("sheetName");
      }

      BoundingRectangle rectangle;

      if (!BoundingRectangles.TryGetValue(sheetName, out rectangle))
      {
        // A sheet with no cells has no rectangle, so asking for one throws instead of returning an
        // empty rectangle.
        throw new ArgumentOutOfRangeException("sheetName");
      }

      return rectangle;
    }

    public IEnumerable<CellKey> GetCells(String sheetName)
    {
      if (String.IsNullOrEmpty(sheetName))
      {
        throw new ArgumentNullException("sheetName");
      }

      // Returns the sheet's own key collection, or an empty array when the sheet has no cells.
      return Cells.ContainsKey(sheetName) ? Cells[sheetName].Keys : new CellKey[0];
    }

    public T GetValue(CellKey key)
    {
      if (key == null)
      {
        throw new ArgumentNullException("key");
      }

      LargeDictionary<CellKey, T> sheetCells;
      T cell;

      if (!Cells.TryGetValue(key.SheetName, out sheetCells) || !sheetCells.TryGetValue(key, out cell))
      {
        // A missing sheet and a missing cell both end in ArgumentOutOfRangeException; call
        // ContainKey first to test.
        throw new ArgumentOutOfRangeException("key");
      }

      return cell;
    }

    public Boolean ContainKey(CellKey key)
    {
      if (key == null)
      {
        throw new ArgumentNullException("key");
      }

      LargeDictionary<CellKey, T> sheetCells;

      if (!Cells.TryGetValue(key.SheetName, out sheetCells))
      {
        return false;
      }

      return sheetCells.ContainsKey(key);
    }

    public void Remove(CellKey key)
    {
      if (key == null)
      {
        throw new ArgumentNullException("key");
      }

      LargeDictionary<CellKey, T> sheetCells;

      if (Cells.TryGetValue(key.SheetName, out sheetCells))
      {
        sheetCells.Remove(key);

        // Removing a cell does not shrink the rectangle. The rectangle is only discarded with the
        // sheet's last cell, so until then it may still span removed cells.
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

    private LargeDictionary<String, LargeDictionary<CellKey, T>> myCells;
    private LargeDictionary<String, BoundingRectangle> myBoundingRectangles;
  }
}
