using System;
using System.Collections.Generic;
using System.Drawing;
using OfficeOpenXml;
using OfficeOpenXml.ConditionalFormatting;
using OfficeOpenXml.ConditionalFormatting.Contracts;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Style;
using Telrirex.Excel.Shared.Enums;
using Telrirex.Excel.Shared.Interfaces;
using Telrirex.Excel.Shared.Models;
using GartaDex;

namespace PririNor.EPPlus
{
	/// <summary>
	/// Wraps an EPPlus ExcelRange object to implement the IJetRange interface
	/// </summary>
	internal class ExcelRangeJetWrapper : IJetRange, IDisposable
	{
		private readonly ExcelRange _excelRange;

		public ExcelRangeJetWrapper(ExcelRange excelRange)
		{
			_excelRange = excelRange ?? throw new ArgumentNullException(nameof(excelRange));
		}

		/// <summary>
		/// Gets the wrapped EPPlus range.
		/// </summary>
		internal ExcelRange ExcelRange => _excelRange;

		/// <summary>
		/// Gets the cell at the given one-based position relative to the upper left cell of this range.
		/// </summary>
		public IJetRange this[int row, int column, bool @unchecked]
		{
			get
			{
				// Bounds use the range size, so row may be 1 through Rows and column 1 through
				// Columns.
				if (!@unchecked && (row < 1 || column < 1 || row > _excelRange.Rows || column > _excelRange.Columns))
				{
					throw new IndexOutOfRangeException();
				}

				// row and column are one-based offsets from the start cell: in C5:E9, [2,3] is row
				// 6, column 5 (E6). When unchecked, values outside the range pass through, so
				// [0,1] gives C4.
				return new ExcelRangeJetWrapper(_excelRange.Worksheet.Cells[_excelRange.Start.Row + row - 1, _excelRange.Start.Column + column - 1]);
			}
		}

		/// <summary>
		/// Gets the number of cells in the range.
		/// </summary>
		public long Count => (_excelRange.End.Row - _excelRange.Start.Row + 1) * (_excelRange.End.Column - _excelRange.Start.Column + 1);

		/// <summary>
		/// Gets the worksheet that contains the range.
		/// </summary>
		public IJetWorksheet Parent => new ExcelWorksheetJetWrapper(_excelRange.Worksheet);

		/// <summary>
		/// Gets the first row index (one based) of the range.
		/// </summary>
		public int Row => _excelRange.Start.Row;

		/// <summary>
		/// Gets the first column index (one based) of the range.
		/// </summary>
		public int Column => _excelRange.Start.Column;

		/// <summary>
		/// Gets or sets the value of the range.
		/// </summary>
		public object Value
		{
			get => _excelRange.Value;
			set => _excelRange.Value = value;
		}

		/// <summary>
		/// Returns the formula of the first cell of the range, prefixed with '='.
		/// </summary>
		public string FormulaString
		{
			get
			{
				string formula;
				// With several cells, only the first cell's formula is returned. An empty formula
				// gives an empty string, never a bare "=".
				if (Count > 1)
				{
					formula = _excelRange.Worksheet.Cells[_excelRange.Start.Row, _excelRange.Start.Column].Formula;
					if (!string.IsNullOrEmpty(formula))
					{
						return "=" + formula;
					}

					return string.Empty;
				}

				formula = _excelRange.Formula;
				if (!string.IsNullOrEmpty(formula))
				{
					return "=" + formula;
				}

				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the R1C1-style formulas of the range as a one-based array.
		/// </summary>
		public object[,] FormulaLocalList
		{
			get
			{
				// --> If count is one...
				if (Count == 1)
				{
					// Arrays are built with lower bounds of 1 on both dimensions, so callers index
					// from [1,1] and never from [0,0].
					var list = Array.CreateInstance(typeof(object), new[] { 1, 1 }, new[] { 1, 1 });
					list.SetValue(string.IsNullOrEmpty(_excelRange.FormulaR1C1) ? _excelRange.FormulaR1C1 : "=" + _excelRange.FormulaR1C1, 1, 1);
					return (object[,])list;
				}

				var rows = _excelRange.End.Row - _excelRange.Start.Row + 1;
				var columns = _excelRange.End.Column - _excelRange.Start.Column + 1;
				var excelFormulas = Array.CreateInstance(typeof(object), new[] { rows, columns }, new[] { 1, 1 });
				for (var r = 0; r < rows; r++)
				{
					for (var c = 0; c < columns; c++)
					{
						var formula = _excelRange.Worksheet.Cells[_excelRange.Start.Row + r, _excelRange.Start.Column + c].FormulaR1C1;

						// Cells without a formula keep their empty value, with no '=' added.
						excelFormulas.SetValue(string.IsNullOrEmpty(formula) ? formula : "=" + formula, r + 1, c + 1);
					}
				}

				return (object[,])excelFormulas;
			}
		}

		/// <summary>
		/// Gets the range address in the requested address mode, optionally prefixed with the worksheet name.
		/// </summary>
		public string GetAddress(AddressMode addressMode = AddressMode.Absolute, bool external = false)
		{
			string address;

			switch (addressMode)
			{
				case AddressMode.Relative:
					address = _excelRange.Address;
					break;

				case AddressMode.RowAbsolute:
					// Puts '$' before the row only: a C5:D7 range gives "C$5:D$7", and a single
					// cell gives just "C$5".
					address = $"{_excelRange.Start.Column.GetExcelColumn()}${_excelRange.Start.Row}";
					if (_excelRange.End.Row != _excelRange.Start.Row || _excelRange.End.Column != _excelRange.Start.Column)
					{
						address += $":{_excelRange.End.Column.GetExcelColumn()}${_excelRange.End.Row}";
					}
					break;

				case AddressMode.ColumnAbsolute:
					// Puts '$' before the column only: C5:D7 gives "$C5:$D7".
					address = $"${_excelRange.Start.Column.GetExcelColumn()}{_excelRange.Start.Row}";
					if (_excelRange.End.Row != _excelRange.Start.Row || _excelRange.End.Column != _excelRange.Start.Column)
					{
						address += $":${_excelRange.End.Column.GetExcelColumn()}{_excelRange.End.Row}";
					}
					break;

				case AddressMode.Absolute:
					// FullAddress already carries the sheet name, so the prefix step below adds
					// nothing in this mode.
					address = _excelRange.FullAddressAbsolute;
					break;

				default:
					address = _excelRange.Address;
					break;
			}

			// If external is requested but the address doesn't include the sheet name, add the current sheet name as prefix
			if (external && !address.Contains("!"))
			{
				// The raw sheet name is used here without quotes.
				address = $"{_excelRange.Worksheet.Name}!{address}";
			}

			return address;
		}

		/// <summary>
		/// Returns true when this range intersects, even partially, one of the supplied ranges.
		/// </summary>
		/// <param name="ranges">Ranges to check against</param>
		/// <returns>True if this range intersects any of the supplied ranges</returns>
		public bool IntersectsAnyRange(params IJetRange[] ranges)
		{
			if (ranges == null)
			{
				throw new ArgumentNullException(nameof(ranges));
			}

			// Get the row and column coordinates of this range
			var thisRect = GetRangeRectangle(this);

			// Check against each range
			foreach (var otherRange in ranges)
			{
				// Bounds are inclusive on both axes: B2:C3 and C3:D4 share C3 and intersect, while
				// B2:C3 and D2:E3 do not, because column 3 is before column 4. Any IJetRange
				// implementation works, since only Row, Column, LastRow and LastColumn are read.
				// An empty array returns false.
				var otherRect = GetRangeRectangle(otherRange);

				// Check if rectangles intersect
				if (RectanglesIntersect(thisRect, otherRect))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Reports if the object is part of a merged cell.
		/// </summary>
		public bool IsMergedCell => _excelRange.Merge;

		/// <summary>
		/// Copies the range and stores it on the clipboard for a later Paste operation.
		/// </summary>
		public void Copy()
		{
			throw new NotImplementedException("EPPlus doesn't support copying to clipboard directly");
		}

		/// <summary>
		/// Copies the range and stores it in the specified destination.
		/// </summary>
		/// <param name="destination">Represents the worksheet area where the cells will be stored.</param>
		public void Copy(IJetRange destination)
		{
			if (destination == null)
			{
				throw new ArgumentNullException(nameof(destination));
			}

			// Only ranges of this wrapper type can be targets, because the copy needs the
			// underlying EPPlus range.
			var destWrapper = destination as ExcelRangeJetWrapper;

			if (destWrapper != null)
			{
				_excelRange.Copy(destWrapper._excelRange);
			}
			else
			{
				throw new ArgumentException("Destination range must be an EPPlus range", nameof(destination));
			}
		}

		/// <summary>
		/// Returns the version of the excel file format. It always returns 16 since EPPlus creates xlsx files.
		/// </summary>
		public int ApplicationVersion => 16;

		public void DeleteConditionalFormatting()
		{
			// Get conditional formatting rules that intersect with this range
			var conditionalFormattings = _excelRange.GetConditionalFormattings();

			foreach (var cf in conditionalFormattings)
			{
				// Each rule that touches this range is removed from the worksheet as a whole, so
				// it also stops applying to its cells outside this range.
				_excelRange.Worksheet.ConditionalFormatting.Remove(cf);
			}
		}

		public void PasteSpecialMergeConditionalFormatting()
		{
			// EPPlus doesn't support this specific operation
			throw new NotImplementedException("EPPlus doesn't support PasteSpecialMergeConditionalFormatting directly");
		}

		public void AddTag(string tag, params string[] values)
		{
			AddTag(tag, true, values);
		}

		/// <summary>
		/// Tries a plain A1 write first, then an A1 write with a per-cell retry, and throws only
		/// when both report failure. Nothing is rolled back, so cells
		/// written before a failed attempt keep their new formulas.
		/// </summary>
		public void AddTag(string tag, bool translate, params string[] values)
		{
			if (tag == null)
			{
				throw new ArgumentNullException(nameof(tag));
			}

			if (string.IsNullOrEmpty(tag))
			{
				throw new ArgumentException("The tag cannot be null or empty.", nameof(tag));
			}

			// Get the formulas with tags
			var formulas = FormulaList;

			// Add the tag to each formula
			for (int rowIndex = 1; rowIndex <= formulas.GetLength(0); rowIndex++)
			{
				for (int colIndex = 1; colIndex <= formulas.GetLength(1); colIndex++)
				{
					// Only null entries are skipped, so empty formula strings still go through the
					// tag call.
					if (formulas[rowIndex, colIndex] != null)
					{
						formulas[rowIndex, colIndex] = GartaDex.Resources.JetTags.AddTag(
							formulas[rowIndex, colIndex].ToString(),
							tag,
							translate,
							values);
					}
				}
			}

			// Update the cells with the new formulas
			if (!TrySetFormulaList(formulas, false, false) && !TrySetFormulaList(formulas, false, true))
			{
				throw new InvalidOperationException(
					$"Tag {tag} could not be added to cell {GetAddress()}.");
			}
		}

		/// <summary>
		/// Expects a one-based array such as FormulaList or FormulaLocalList returns. Element [1,1]
		/// goes to the first cell of this range, and the array may be larger than the range, so
		/// writes can reach past it. A null entry writes null to that cell.
		/// </summary>
		public bool TrySetFormulaList(object[,] formulas, bool useLocal, bool useFallback)
		{
			if (formulas == null)
			{
				throw new ArgumentNullException(nameof(formulas));
			}

			try
			{
				// Set the formulas cell by cell
				int rows = formulas.GetLength(0);
				int cols = formulas.GetLength(1);

				// Use the appropriate formula property based on useLocal
				if (useLocal)
				{
					for (int row = 1; row <= rows; row++)
					{
						for (int col = 1; col <= cols; col++)
						{
							// TrimStart removes every leading '=', so "==A1" is written as "A1".
							_excelRange.Worksheet.Cells[_excelRange.Start.Row + row - 1, _excelRange.Start.Column + col - 1].FormulaR1C1 =
								formulas[row, col]?.ToString()?.TrimStart('=');
						}
					}
				}
				else
				{
					for (int row = 1; row <= rows; row++)
					{
						for (int col = 1; col <= cols; col++)
						{
							_excelRange.Worksheet.Cells[_excelRange.Start.Row + row - 1, _excelRange.Start.Column + col - 1].Formula =
								formulas[row, col]?.ToString()?.TrimStart('=');
						}
					}
				}

				return true;
			}
			catch (Exception)
			{
				// Any exception in the first pass lands here with some cells already written.
				// Without a fallback the caller only sees false.
				if (!useFallback)
				{
					return false;
				}

				// Try cell by cell approach as fallback
				try
				{
					int rows = formulas.GetLength(0);
					int cols = formulas.GetLength(1);

					for (int row = 1; row <= rows; row++)
					{
						for (int col = 1; col <= cols; col++)
						{
							var cell = _excelRange.Worksheet.Cells[_excelRange.Start.Row + row - 1, _excelRange.Start.Column + col - 1];
							if (useLocal)
							{
								cell.FormulaR1C1 = formulas[row, col]?.ToString()?.TrimStart('=');
							}
							else
							{
								cell.Formula = formulas[row, col]?.ToString()?.TrimStart('=');
							}
						}
					}

					return true;
				}
				catch
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Gets Formula of a range object. A Variant value which represents the formula for that range, in A1-style syntax.
		/// </summary>
		public object Formula
		{
			get
			{
				var formula = _excelRange.Formula;
				if (!string.IsNullOrEmpty(formula))
				{
					return "=" + formula;
				}
				// Returns EPPlus's empty formula unchanged, so callers see it without an '='
				// prefix.
				return formula;
			}
			// A null value clears the formula. A leading '=' is stripped because EPPlus stores
			// formulas without it.
			set => _excelRange.Formula = value?.ToString()?.TrimStart('=');
		}

		/// <summary>
		/// Gets or sets the formula of the range in R1C1-style syntax.
		/// </summary>
		public object FormulaLocal
		{
			get
			{
				// EPPlus doesn't directly support localized formulas in the same way Excel does
				var formula = _excelRange.FormulaR1C1;
				if (!string.IsNullOrEmpty(formula))
				{
					return "=" + formula;
				}
				return formula;
			}
			set => _excelRange.FormulaR1C1 = value?.ToString()?.TrimStart('=');
		}

		/// <summary>
		/// Gets Formula of a range object. An array that represents the formula for that range, in A1-style syntax.
		/// </summary>
		public object[,] FormulaList
		{
			get
			{
				if (Count == 1)
				{
					var formula = _excelRange.Formula;
					var list = Array.CreateInstance(typeof(object), new[] { 1, 1 }, new[] { 1, 1 });
					list.SetValue(string.IsNullOrEmpty(formula) ? formula : "=" + formula, 1, 1);
					return (object[,])list;
				}

				int rows = _excelRange.End.Row - _excelRange.Start.Row + 1;
				int columns = _excelRange.End.Column - _excelRange.Start.Column + 1;

				var formulas = Array.CreateInstance(typeof(object), new[] { rows, columns }, new[] { 1, 1 });
				for (var r = 0; r < rows; r++)
				{
					for (var c = 0; c < columns; c++)
					{
						var formula = _excelRange.Worksheet.Cells[_excelRange.Start.Row + r, _excelRange.Start.Column + c].Formula;
						// Same rule as FormulaLocalList: only non-empty formulas get the '='
						// prefix.
						formulas.SetValue(string.IsNullOrEmpty(formula) ? formula : "=" + formula, r + 1, c + 1);
					}
				}

				return (object[,])formulas;
			}
		}

		/// <summary>
		/// Gets the R1C1-style formula of the first cell of the range, prefixed with '='.
		/// </summary>
		public string FormulaLocalString
		{
			get
			{
				string formula;
				if (Count > 1)
				{
					formula = _excelRange.Worksheet.Cells[_excelRange.Start.Row, _excelRange.Start.Column].FormulaR1C1;

					if (!string.IsNullOrEmpty(formula))
					{
						return "=" + formula;
					}

					return string.Empty;
				}

				formula = _excelRange.FormulaR1C1;
				if (!string.IsNullOrEmpty(formula))
				{
					return "=" + formula;
				}

				return string.Empty;
			}
		}

		/// <summary>
		/// Returns an array with all the values in the range.
		/// </summary>
		public object[,] ValueList
		{
			get
			{
				// --> If count is one...
				if (Count == 1)
				{
					// A single cell is read through the range itself, and larger ranges cell by
					// cell. Both give a one-based array.
					var list = Array.CreateInstance(typeof(object), new[] { 1, 1 }, new[] { 1, 1 });
					list.SetValue(_excelRange.Value, 1, 1);
					return (object[,])list;
				}

				var rows = _excelRange.End.Row - _excelRange.Start.Row + 1;
				var columns = _excelRange.End.Column - _excelRange.Start.Column + 1;
				var values = Array.CreateInstance(typeof(object), new[] { rows, columns }, new[] { 1, 1 });
				for (var r = 0; r < rows; r++)
				{
					for (var c = 0; c < columns; c++)
					{
						values.SetValue(_excelRange.Worksheet.Cells[_excelRange.Start.Row + r, _excelRange.Start.Column + c].Value, r + 1, c + 1);
					}
				}

				return (object[,])values;
			}
		}

		/// <summary>
		/// Returns Value in string form.
		/// </summary>
		public string ValueString
		{
			get
			{
				var value = Value;
				if (value == null)
				{
					return string.Empty;
				}

				return value.ToString();
			}
		}

		/// <summary>
		/// Inserts cells at the range, shifting the existing cells to the right.
		/// </summary>
		public void InsertRight()
		{
			_excelRange.Worksheet.Cells[_excelRange.Start.Row, _excelRange.Start.Column, _excelRange.End.Row, _excelRange.End.Column].Insert(eShiftTypeInsert.Right);
		}

		/// <summary>
		/// Inserts cells at the range, shifting the existing cells down.
		/// </summary>
		public void InsertDown()
		{
			_excelRange.Worksheet.Cells[_excelRange.Start.Row, _excelRange.Start.Column, _excelRange.End.Row, _excelRange.End.Column].Insert(eShiftTypeInsert.Down);
		}

		/// <summary>
		/// Returns the range of the entire row of the first cell in this range.
		/// </summary>
		public IJetRange EntireReplicationRow
		{
			get
			{
				// The row runs from column 1 to the last used column of the worksheet, not to the
				// sheet's full width. It depends on the worksheet having a used area.
				var entireRow = _excelRange.Worksheet.Cells[_excelRange.Start.Row, 1, _excelRange.Start.Row, _excelRange.Worksheet.Dimension.End.Column];
				return new ExcelRangeJetWrapper(entireRow);
			}
		}

		/// <summary>
		/// Returns the range of the entire column of the first cell in this range.
		/// </summary>
		public IJetRange EntireReplicationColumn
		{
			get
			{
				// The column runs from row 1 to the last used row of the worksheet.
				var entireColumn = _excelRange.Worksheet.Cells[1, _excelRange.Start.Column, _excelRange.Worksheet.Dimension.End.Row, _excelRange.Start.Column];
				return new ExcelRangeJetWrapper(entireColumn);
			}
		}

		/// <summary>
		/// Returns the rows of this range.
		/// </summary>
		public IJetRange ReplicationRows
		{
			get
			{
				var rows = _excelRange.Worksheet.Cells[_excelRange.Start.Row, _excelRange.Start.Column, _excelRange.End.Row, _excelRange.End.Column];
				return new ExcelRangeJetWrapper(rows);
			}
		}

		/// <summary>
		/// Returns the columns of this range.
		/// </summary>
		public IJetRange ReplicationColumns
		{
			get
			{
				var columns = _excelRange.Worksheet.Cells[_excelRange.Start.Row, _excelRange.Start.Column, _excelRange.End.Row, _excelRange.End.Column];
				return new ExcelRangeJetWrapper(columns);
			}
		}

		/// <summary>
		/// Returns a range offset from the upper left cell.
		/// </summary>
		public IJetRange ReplicationOffset(int row, int column)
		{
			// The offset is relative to the start cell and may be negative: from B3, (-1, 2) gives
			// D2. The result is always a single cell.
			int newRow = _excelRange.Start.Row + row;
			int newColumn = _excelRange.Start.Column + column;

			if (newRow < 1 || newColumn < 1)
			{
				throw new ArgumentOutOfRangeException("Offset would result in an invalid cell reference");
			}

			var offsetRange = _excelRange.Worksheet.Cells[newRow, newColumn];
			return new ExcelRangeJetWrapper(offsetRange);
		}

		/// <summary>
		/// Gets the merge area of the cell.
		/// </summary>
		public IJetRange MergeArea
		{
			get
			{
				if (!IsMergedCell)
				{
					return this;
				}

				// EPPlus provides info about MergedCells in the worksheet
				// We can use that to get the merged range
				var worksheet = _excelRange.Worksheet;
				var startRow = _excelRange.Start.Row;
				var startCol = _excelRange.Start.Column;

				// Only the first cell of this range is matched against each merged area. If no
				// area holds it, this range is returned unchanged.
				foreach (var mergedRange in worksheet.MergedCells)
				{
					// Check whether the merged range, e.g. "A1:B2", contains the first cell
					var merged = new ExcelAddress(mergedRange);
					if (startRow >= merged.Start.Row && startRow <= merged.End.Row &&
						startCol >= merged.Start.Column && startCol <= merged.End.Column)
					{
						var range = worksheet.Cells[merged.Start.Row, merged.Start.Column, merged.End.Row, merged.End.Column];
						return new ExcelRangeJetWrapper(range);
					}
				}

				return this;
			}
		}

		/// <summary>
		/// Enumerates the individual cells of the range.
		/// </summary>
		public IEnumerable<IJetRange> ReplicationCells
		{
			get
			{
				// Cells are produced lazily in row-major order, with a new wrapper for each cell.
				int rows = _excelRange.End.Row - _excelRange.Start.Row + 1;
				int cols = _excelRange.End.Column - _excelRange.Start.Column + 1;

				for (int i = 0; i < rows; i++)
				{
					for (int j = 0; j < cols; j++)
					{
						var cell = _excelRange.Worksheet.Cells[_excelRange.Start.Row + i, _excelRange.Start.Column + j];
						yield return new ExcelRangeJetWrapper(cell);
					}
				}
			}
		}

		/// <summary>
		/// Returns true if one or more of the cells in the range has a conditional format.
		/// </summary>
		public bool ContainsConditionalFormat
		{
			get
			{
				// Check if any conditional formatting rules intersect with this range
				var conditionalFormattings = _excelRange.GetConditionalFormattings();

				return conditionalFormattings.Count > 0;
			}
		}

		/// <summary>
		/// Gets the last row index (one based) of the range.
		/// </summary>
		public int LastRow => _excelRange.End.Row;

		/// <summary>
		/// Gets the last column index (one based) of the range.
		/// </summary>
		public int LastColumn => _excelRange.End.Column;

		/// <summary>
		/// Gets a direct precedents range which provides a mapping to range.DirectPrecedents.
		/// </summary>
		public IJetRange DirectPrecedents
		{
			get
			{
				// EPPlus doesn't provide built-in formula dependency analysis
				throw new NotImplementedException("DirectPrecedents is not implemented in EPPlus");
			}
		}

		/// <summary>
		/// Gets a direct dependents range which provides a mapping to range.DirectDependents.
		/// </summary>
		public IJetRange DirectDependents
		{
			get
			{
				// EPPlus doesn't provide built-in formula dependency analysis
				throw new NotImplementedException("DirectDependents is not implemented in EPPlus");
			}
		}

		/// <summary>
		/// Finds the cells in this range that have a formula starting with one of the specified strings
		/// </summary>
		/// <param name="searchDirection">The direction to search (not used in this implementation)</param>
		/// <param name="formulaStartTags">An array of strings that the formula should start with</param>
		/// <returns>An enumeration of IJetRange objects matching the criteria</returns>
		public IEnumerable<IJetRange> FastFindStartsWith(SearchDirection searchDirection, params string[] formulaStartTags)
		{
			// Iterate through all cells in the range
			foreach (var cell in ReplicationCells)
			{
				// Get the cell's formula
				var wrapper = (ExcelRangeJetWrapper)cell;
				var formula = wrapper._excelRange.Formula;

				// Check if formula exists and starts with one of our specified tags
				if (!string.IsNullOrEmpty(formula))
				{
					// Add the '=' sign at the beginning for formula comparison
					formula = "=" + formula;

					foreach (var tag in formulaStartTags)
					{
						// The formula carries a leading '=' here, so tags are expected to include
						// it, as in "=SUM(". Matching ignores case.
						if (formula.StartsWith(tag, StringComparison.OrdinalIgnoreCase))
						{
							yield return cell;
							break; // Once we've found a match in this cell, move on to the next cell
						}
					}
				}
			}
		}

		/// <summary>
		/// Finds the cells in this range that have a formula starting with one of the specified strings after a specific row and column
		/// </summary>
		/// <param name="searchDirection">The direction to search (not used in this implementation)</param>
		/// <param name="afterRow">Start searching after this row (exclusive)</param>
		/// <param name="afterColumn">Start searching after this column (exclusive if on afterRow, otherwise inclusive)</param>
		/// <param name="inDesignMode">Whether we're in design mode or not (not used in this implementation)</param>
		/// <param name="formulaStartTags">An array of strings that the formula should start with</param>
		/// <returns>An enumeration of IJetRange objects matching the criteria</returns>
		public IEnumerable<IJetRange> FastFindStartsWith(SearchDirection searchDirection, int afterRow, int afterColumn, bool inDesignMode, params string[] formulaStartTags)
		{
			// Row and column are worksheet positions, not positions inside this range. Cells come
			// in row-major order, so once one cell lies past the start point, every later cell
			// does too, and the check is not needed again.
			bool isAfterStartCell = false;

			// Iterate through all cells in the range
			foreach (var cell in ReplicationCells)
			{
				var wrapper = (ExcelRangeJetWrapper)cell;
				// A cell is skipped when it is on an earlier row, or on afterRow at or before
				// afterColumn. With afterRow 3 and afterColumn 2, C3 is the first cell kept.
				if (!isAfterStartCell)
				{
					// Skip cells before or equal to the starting point
					if (wrapper.Row <= afterRow && (wrapper.Row != afterRow || wrapper.Column <= afterColumn))
					{
						continue;
					}

					isAfterStartCell = true;
				}

				// Get the cell's formula and check if it starts with one of our tags
				var formula = wrapper._excelRange.Formula;

				if (!string.IsNullOrEmpty(formula))
				{
					// Add the '=' sign at the beginning for formula comparison
					formula = "=" + formula;

					foreach (var tag in formulaStartTags)
					{
						if (formula.StartsWith(tag, StringComparison.OrdinalIgnoreCase))
						{
							yield return cell;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Finds the cells in this range that have a formula starting with one of the specified strings after a specific row and column
		/// </summary>
		/// <param name="searchDirection">The direction to search (not used in this implementation)</param>
		/// <param name="afterRow">Start searching after this row (exclusive)</param>
		/// <param name="afterColumn">Start searching after this column (exclusive if on afterRow, otherwise inclusive)</param>
		/// <param name="formulaStartTags">An array of strings that the formula should start with</param>
		/// <returns>An enumeration of IJetRange objects matching the criteria</returns>
		public IEnumerable<IJetRange> FastFindStartsWith(SearchDirection searchDirection, int afterRow, int afterColumn, params string[] formulaStartTags)
		{
			// Call the overloaded method with inDesignMode defaulting to true
			return FastFindStartsWith(searchDirection, afterRow, afterColumn, true, formulaStartTags);
		}

		/// <summary>
		/// Finds the cells in this range that have a formula starting with one of the specified strings
		/// </summary>
		/// <param name="searchDirection">The direction to search (not used in this implementation)</param>
		/// <param name="inDesignMode">Whether we're in design mode or not (not used in this implementation)</param>
		/// <param name="formulaStartTags">An array of strings that the formula should start with</param>
		/// <returns>An enumeration of IJetRange objects matching the criteria</returns>
		public IEnumerable<IJetRange> FastFindStartsWith(SearchDirection searchDirection, bool inDesignMode, params string[] formulaStartTags)
		{
			// Call the existing overload that starts at the first cell (1,1)
			return FastFindStartsWith(searchDirection, 1, 1, inDesignMode, formulaStartTags);
		}

		/// <summary>
		/// Finds the first cell in this range that contains an error value. Optionally specify function names to look for within the formula.
		/// </summary>
		/// <param name="formulaSheet">A reference to the sheet that we're working against (used to resolve names)</param>
		/// <param name="functionNames">Functions names to look for as text strings</param>
		/// <returns>The first cell with an error value, or null if none found</returns>
		public IJetRange FindFirstError(IJetWorksheet formulaSheet, params string[] functionNames)
		{
			// Iterate through all cells in the range
			foreach (var cell in ReplicationCells)
			{
				// Check if the cell contains an error value (starts with "#")
				if (cell.Value is string value && value.StartsWith("#"))
				{
					// If function names specified, check if the formula contains any of them
					if (functionNames != null && functionNames.Length > 0)
					{
						// Any string value starting with '#' gets here, typed text included. When
						// names are given, the error must also come from a formula that calls one
						// of them.
						bool hasFunctionName = false;

						// Get the formula from the cell (if any)
						var formula = ((ExcelRangeJetWrapper)cell)._excelRange.Formula;
						if (string.IsNullOrEmpty(formula))
						{
							continue;  // Skip cells without formulas but with error values
						}

						// Check each function name
						foreach (var funcName in functionNames)
						{
							// Look for the function name followed by an opening parenthesis
							if (formula.IndexOf(funcName + "(", StringComparison.OrdinalIgnoreCase) >= 0)
							{
								hasFunctionName = true;
								break;
							}
						}

						if (!hasFunctionName)
						{
							continue;  // Skip if function name not found in formula
						}
					}

					// Found a cell with an error value that meets our criteria
					return cell;
				}
			}

			// No cells with error values were found
			return null;
		}

		/// <summary>
		/// Gets the RangeHasFormula enumeration value for the current range
		/// </summary>
		public RangeHasFormula HasFormula
		{
			get
			{
				// When every cell holds a formula, this returns SomeCells. Mixed is returned as
				// soon as both kinds have been seen.
				bool hasFormulaCells = false;
				bool hasNonFormulaCells = false;

				// Iterate through all cells in the range
				foreach (var cell in ReplicationCells)
				{
					var wrapper = (ExcelRangeJetWrapper)cell;
					if (!string.IsNullOrEmpty(wrapper._excelRange.Formula))
					{
						hasFormulaCells = true;
					}
					else
					{
						hasNonFormulaCells = true;
					}

					// Early exit if we've determined that we have a mix of formula and non-formula cells
					if (hasFormulaCells && hasNonFormulaCells)
					{
						return RangeHasFormula.Mixed;
					}
				}

				// Determine the result based on our findings
				if (hasFormulaCells)
				{
					return RangeHasFormula.True;
				}

				return RangeHasFormula.False;
			}
		}

		#region Remaining Interface Methods

		public void Activate()
		{
			// No direct equivalent in EPPlus
		}

		public void SetNumberFormat(NumberFormats format)
		{
			// Convert from our generic NumberFormats enum to EPPlus's NumberFormat
			string formatCode;

			// Map our enum values to appropriate Excel format codes
			switch (format)
			{
				case NumberFormats.General:
					formatCode = "General";
					break;
				case NumberFormats.Number:
					// This code has no currency symbol. Unlisted formats fall back to General.
					formatCode = "#,##0.00";
					break;
				case NumberFormats.Accounting:
					formatCode = "_($* #,##0.00_);_($* (#,##0.00);_($* \"-\"??_);_(@_)";
					break;
				case NumberFormats.Date:
					formatCode = "mm-dd-yy";
					break;
				case NumberFormats.Text:
					formatCode = "@";
					break;
				default:
					formatCode = "General";
					break;
			}

			// Apply the number format to the range
			_excelRange.Style.Numberformat.Format = formatCode;
		}

		public void Calculate()
		{
			// EPPlus doesn't have a way to calculate a specific range
			throw new NotImplementedException("EPPlus doesn't support calculating individual ranges");
		}

		/// <summary>
		/// The tag is looked up in the displayed value text, not in the formula.
		/// </summary>
		public bool ContainsTag(string tag)
		{
			// Check if the cell value contains the specified tag
			return GartaDex.Resources.JetTags.ValueContainsTag(this.ValueString, tag);
		}

		public bool ContainsTag(string tag, bool conditional)
		{
			// Check if the cell value contains the specified tag
			return GartaDex.Resources.JetTags.ValueContainsTag(this.ValueString, tag, conditional);
		}

		/// <summary>
		/// Only this range's own Formula is checked. A name matches when followed by '(' anywhere
		/// in the text, so "SUM" also matches inside "DSUM(". An empty names array returns false.
		/// </summary>
		public bool CellContainsFormulas(params string[] functionNames)
		{
			if (functionNames == null)
			{
				throw new ArgumentNullException(nameof(functionNames));
			}

			// Get formula from EPPlus
			var formula = _excelRange.Formula;
			if (string.IsNullOrEmpty(formula))
			{
				return false;
			}

			// Check for each function name
			foreach (var functionName in functionNames)
			{
				// Look for the function name followed by an opening parenthesis
				if (formula.IndexOf(functionName + "(", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					return true;
				}
			}

			return false;
		}

		public IEnumerable<IJetRange> FastFindContains(SearchDirection searchDirection, params string[] searchStrings)
		{
			// Iterate through all cells in the range
			foreach (var cell in ReplicationCells)
			{
				// Get the cell's formula
				var wrapper = (ExcelRangeJetWrapper)cell;
				var formula = wrapper._excelRange.Formula;

				// Check if formula exists and contains one of our specified strings
				if (!string.IsNullOrEmpty(formula))
				{
					foreach (var searchString in searchStrings)
					{
						// This match runs on the formula without its '=' and ignores case.
						if (formula.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0)
						{
							yield return cell;
							break; // Once we've found a match in this cell, move on to the next cell
						}
					}
				}
			}
		}

		public void Dirty()
		{
			// No direct equivalent in EPPlus
		}

		public string NumberFormat
		{
			get => _excelRange.Style.Numberformat.Format;
			set => _excelRange.Style.Numberformat.Format = value;
		}

		public double FontSize => _excelRange.Style.Font.Size;

		public Color FontColor
		{
			get => _excelRange.Style.Font.Color.ToColor();
			set => _excelRange.Style.Font.Color.SetColor(value);
		}

		public bool Bold
		{
			get => _excelRange.Style.Font.Bold;
			set => _excelRange.Style.Font.Bold = value;
		}

		public bool Italic
		{
			get => _excelRange.Style.Font.Italic;
			set => _excelRange.Style.Font.Italic = value;
		}

		public Color BackgroundColor
		{
			get => _excelRange.Style.Fill.BackgroundColor.ToColor();
			set
			{
				// EPPlus rejects a fill color while the pattern is None, so the pattern has to be
				// set first.
				_excelRange.Style.Fill.PatternType = ExcelFillStyle.Solid;
				_excelRange.Style.Fill.BackgroundColor.SetColor(value);
			}
		}

		public double OutlineLevel
		{
			get => _excelRange.Worksheet.Row(_excelRange.Start.Row).OutlineLevel;
			// Only the first row of the range is read or set. The value is truncated, so 2.9
			// becomes level 2.
			set => _excelRange.Worksheet.Row(_excelRange.Start.Row).OutlineLevel = (int)value;
		}

		public int? IndentLevel => _excelRange.Style.Indent;

		public HorizontalAlignments HorizontalAlignment
		{
			// Alignments not listed, such as Justify or Fill, read as General.
			get => _excelRange.Style.HorizontalAlignment switch
			{
				ExcelHorizontalAlignment.Center => HorizontalAlignments.Center,
				ExcelHorizontalAlignment.CenterContinuous => HorizontalAlignments.CenterAcrossSelection,
				ExcelHorizontalAlignment.Left => HorizontalAlignments.Left,
				ExcelHorizontalAlignment.Right => HorizontalAlignments.Right,
				_ => HorizontalAlignments.General
			};

			set
			{
				switch (value)
				{
					case HorizontalAlignments.Center:
						_excelRange.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
						break;

					case HorizontalAlignments.CenterAcrossSelection:
						_excelRange.Style.HorizontalAlignment = ExcelHorizontalAlignment.CenterContinuous;
						break;

					case HorizontalAlignments.Left:
						_excelRange.Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
						break;

					case HorizontalAlignments.Right:
						_excelRange.Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
						break;

					default:
						_excelRange.Style.HorizontalAlignment = ExcelHorizontalAlignment.General;
						break;
				}
			}
		}

		public void SetIndentLevel(int level)
		{
			if (level < 0 || level > 15)  // Excel has limits on indent levels
			{
				throw new ArgumentOutOfRangeException(nameof(level), "Indent level must be between 0 and 15");
			}

			_excelRange.Style.Indent = level;
		}

		public void SetFontSize(double fontSize)
		{
			if (fontSize < 1 || fontSize > 409.55)  // Excel has limits on font size
			{
				throw new ArgumentOutOfRangeException(nameof(fontSize), "Font size must be between 1 and 409.55");
			}

			_excelRange.Style.Font.Size = (float)fontSize;
		}

		public void SetBorder(BorderIndex border, BorderStyle style)
		{
			// Default to black color
			SetBorderInternal(border, style, Color.Black);
		}

		public void SetBorder(BorderIndex border, BorderStyle style, BorderWeight weight)
		{
			// Note: EPPlus handles weight differently, primarily through ExcelBorderStyle
			// We'll use default black color
			SetBorderInternal(border, style, Color.Black);
		}

		public void SetBorder(BorderIndex border, BorderStyle style, BorderWeight weight, Color color)
		{
			// Note: EPPlus handles weight differently, primarily through ExcelBorderStyle
			SetBorderInternal(border, style, color);
		}

		/// <summary>
		/// Only sides whose style is not None are listed, in the order left, right, top, bottom,
		/// up, down.
		/// </summary>
		public IEnumerable<BorderInfo> GetBorders()
		{
			var result = new List<BorderInfo>();

			// Check each possible border and add it to the result if it exists
			if (_excelRange.Style.Border.Left.Style != ExcelBorderStyle.None)
			{
				result.Add(new BorderInfo
				{
					Index = BorderIndex.Left,
					Style = ConvertFromEppBorderStyle(_excelRange.Style.Border.Left.Style),
					Weight = BorderWeight.Medium, // EPPlus doesn't have explicit weight
					Color = _excelRange.Style.Border.Left.Color.ToColor()
				});
			}

			if (_excelRange.Style.Border.Right.Style != ExcelBorderStyle.None)
			{
				result.Add(new BorderInfo
				{
					Index = BorderIndex.Right,
					Style = ConvertFromEppBorderStyle(_excelRange.Style.Border.Right.Style),
					Weight = BorderWeight.Medium,
					Color = _excelRange.Style.Border.Right.Color.ToColor()
				});
			}

			if (_excelRange.Style.Border.Top.Style != ExcelBorderStyle.None)
			{
				result.Add(new BorderInfo
				{
					Index = BorderIndex.Top,
					Style = ConvertFromEppBorderStyle(_excelRange.Style.Border.Top.Style),
					Weight = BorderWeight.Medium,
					Color = _excelRange.Style.Border.Top.Color.ToColor()
				});
			}

			if (_excelRange.Style.Border.Bottom.Style != ExcelBorderStyle.None)
			{
				result.Add(new BorderInfo
				{
					Index = BorderIndex.Bottom,
					Style = ConvertFromEppBorderStyle(_excelRange.Style.Border.Bottom.Style),
					Weight = BorderWeight.Medium,
					Color = _excelRange.Style.Border.Bottom.Color.ToColor()
				});
			}

			// The two diagonal entries report the same style and color, since EPPlus keeps one of
			// each for both.
			if (_excelRange.Style.Border.DiagonalUp)
			{
				result.Add(new BorderInfo
				{
					Index = BorderIndex.DiagonalUp,
					Style = ConvertFromEppBorderStyle(_excelRange.Style.Border.Diagonal.Style),
					Weight = BorderWeight.Medium,
					Color = _excelRange.Style.Border.Diagonal.Color.ToColor()
				});
			}

			if (_excelRange.Style.Border.DiagonalDown)
			{
				result.Add(new BorderInfo
				{
					Index = BorderIndex.DiagonalDown,
					Style = ConvertFromEppBorderStyle(_excelRange.Style.Border.Diagonal.Style),
					Weight = BorderWeight.Medium,
					Color = _excelRange.Style.Border.Diagonal.Color.ToColor()
				});
			}

			return result;
		}

		public void ClearFindWhatParameter()
		{
			// EPPlus doesn't use a parameter for Find operations
			// This is typically used to clear a predefined search parameter in Excel
			// so we can just do nothing here
		}

		public void ReplaceAll(string toReplace, string replacement)
		{
			// string.Replace throws on an empty old value, so empty is rejected here along with
			// null.
			if (string.IsNullOrEmpty(toReplace))
			{
				throw new ArgumentNullException(nameof(toReplace));
			}

			if (replacement == null)
			{
				throw new ArgumentNullException(nameof(replacement));
			}

			// Iterate through all cells in the range
			foreach (ExcelRangeJetWrapper cell in ReplicationCells)
			{
				// Check if this is a formula cell
				var formula = cell._excelRange.Formula;
				// A formula cell has only its formula rewritten; its value is the formula's result.
				if (!string.IsNullOrEmpty(formula) && formula.IndexOf(toReplace, StringComparison.OrdinalIgnoreCase) >= 0)
				{
					cell._excelRange.Formula = formula.Replace(toReplace, replacement);
				}

				// Check if this is a value cell
				var value = cell._excelRange.Value;
				if (string.IsNullOrEmpty(formula) && value is string stringValue && stringValue.IndexOf(toReplace, StringComparison.OrdinalIgnoreCase) >= 0)
				{
					cell._excelRange.Value = stringValue.Replace(toReplace, replacement);
				}
			}
		}

		public bool Hidden
		{
			// Any range on a single row, including a single cell, answers from that row alone.
			// Only multi-row, multi-column ranges look at columns, and then one hidden row or
			// column is enough to return true.
			get
			{
				// A range is hidden only if the rows/columns are hidden
				if (_excelRange.Start.Row == _excelRange.End.Row)
				{
					// Single row range - check just that row
					return _excelRange.Worksheet.Row(_excelRange.Start.Row).Hidden;
				}
				else if (_excelRange.Start.Column == _excelRange.End.Column)
				{
					// Single column range - check just that column
					return _excelRange.Worksheet.Column(_excelRange.Start.Column).Hidden;
				}
				else
				{
					// For multi-row/column ranges, we'll check if any are hidden
					for (int row = _excelRange.Start.Row; row <= _excelRange.End.Row; row++)
					{
						if (_excelRange.Worksheet.Row(row).Hidden)
						{
							return true;
						}
					}

					for (int col = _excelRange.Start.Column; col <= _excelRange.End.Column; col++)
					{
						if (_excelRange.Worksheet.Column(col).Hidden)
						{
							return true;
						}
					}

					return false;
				}
			}
			set
			{
				// If this is a row or column reference
				if (_excelRange.Start.Row == _excelRange.End.Row && _excelRange.Start.Column == _excelRange.Worksheet.Dimension.Start.Column &&
					_excelRange.End.Column == _excelRange.Worksheet.Dimension.End.Column)
				{
					// This is a row reference
					_excelRange.Worksheet.Row(_excelRange.Start.Row).Hidden = value;
				}
				else if (_excelRange.Start.Column == _excelRange.End.Column && _excelRange.Start.Row == _excelRange.Worksheet.Dimension.Start.Row && _excelRange.End.Row == _excelRange.Worksheet.Dimension.End.Row)
				{
					// This is a column reference
					_excelRange.Worksheet.Column(_excelRange.Start.Column).Hidden = value;
				}
				else
				{
					// Set hidden state for each row and column in the range
					for (int row = _excelRange.Start.Row; row <= _excelRange.End.Row; row++)
					{
						_excelRange.Worksheet.Row(row).Hidden = value;
					}

					for (int col = _excelRange.Start.Column; col <= _excelRange.End.Column; col++)
					{
						_excelRange.Worksheet.Column(col).Hidden = value;
					}
				}
			}
		}

		/// <summary>
		/// Stops at the first cell that matches. A null names array throws on the first cell.
		/// </summary>
		public bool ContainsFormulas(params string[] functionNames)
		{
			// Iterate through all cells in the range
			foreach (var cell in ReplicationCells)
			{
				if (cell.CellContainsFormulas(functionNames))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// The picture goes at the top-left corner of the first cell, since SetPosition counts rows
		/// and columns from zero. It is resized only when both sizes are positive, each scaled by
		/// 0.75: 200×100 becomes 150×75. A file that is missing, or a path that is empty, throws
		/// before anything is added.
		/// </summary>
		public void InsertAutoPicture(PictureInfo pictureInfo)
		{
			if (string.IsNullOrEmpty(pictureInfo.FilePath) || !System.IO.File.Exists(pictureInfo.FilePath))
			{
				throw new System.IO.FileNotFoundException("Picture file not found", pictureInfo.FilePath);
			}

			// Add a picture to the worksheet
			var picture = _excelRange.Worksheet.Drawings.AddPicture("AutoPicture", new System.IO.FileInfo(pictureInfo.FilePath));

			// Position the picture at the start cell of this range
			picture.SetPosition(_excelRange.Start.Row - 1, 0, _excelRange.Start.Column - 1, 0);

			// If width and height are specified, resize the picture
			if (pictureInfo.Width > 0 && pictureInfo.Height > 0)
			{
				// EPPlus uses pixels for sizing
				picture.SetSize((int)(pictureInfo.Width * 0.75), (int)(pictureInfo.Height * 0.75));
			}
		}

		public string RemoveTagValue(int index, string tag)
		{
			// Use JetTags.ExtractTag to get the list of tag parameters
			var parameters = new List<string>();
			// ExtractTag fills tag and parameters through ref. The placeholder is then used as a
			// format string with the rebuilt tag as {0}.
			var tagPlaceholder = GartaDex.Resources.JetTags.ExtractTag(FormulaString, ref tag, ref parameters);

			// Remove the value at the specified index
			string removedValue = parameters[index];
			// index must be valid for the extracted parameters, or the list indexer throws before
			// the formula is touched.
			parameters.RemoveAt(index);

			// Rebuild the tag with the remaining parameters
			if (parameters.Count > 0)
			{
				// Remaining values are joined back as "tag=a,b". With none left, the bare tag name
				// is written.
				tag = tag + "=" + parameters.Join(",");
			}

			// Update the formula
			Formula = string.Format(tagPlaceholder, tag);

			return removedValue;
		}

		/// <summary>
		/// A change is detected only by a difference in length, so a result of the same length
		/// returns false and nothing is written.
		/// </summary>
		public bool RemoveTag(string tag)
		{
			// Get the original formula
			var originalFormula = FormulaString;

			// Use JetTags.RemoveTag to get the new formula without the tag
			var newFormula = GartaDex.Resources.JetTags.RemoveTag(originalFormula, tag, false);

			// Check if the formula was changed
			bool result = newFormula.Length != originalFormula.Length;

			// If result is true, set the new formula
			if (result)
			{
				Formula = newFormula;
			}

			return result;
		}

		public string[] GetTagValues(string tag)
		{
			// Use JetTags.GetTagValues to get the values of a tag
			return GartaDex.Resources.JetTags.GetTagValues(FormulaString, tag);
		}
		#endregion

		#region IDisposable Implementation

		private bool Disposed { get; set; }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The flag is all that changes here; the wrapped range is never released.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!Disposed)
			{
				// No unmanaged resources to release in this implementation
				Disposed = true;
			}
		}

		~ExcelRangeJetWrapper()
		{
			Dispose(false);
		}

		#endregion

		#region Private Helper Methods

		/// <summary>
		/// Internal method to set a border without having to duplicate the switch statement
		/// </summary>
		private void SetBorderInternal(BorderIndex border, BorderStyle style, Color color)
		{
			// Convert our style to EPPlus style
			var eppStyle = ConvertToEppBorderStyle(style);

			// Apply the border based on the index
			switch (border)
			{
				case BorderIndex.Left:
					_excelRange.Style.Border.Left.Style = eppStyle;
					_excelRange.Style.Border.Left.Color.SetColor(color);
					break;

				case BorderIndex.Right:
					_excelRange.Style.Border.Right.Style = eppStyle;
					_excelRange.Style.Border.Right.Color.SetColor(color);
					break;

				case BorderIndex.Top:
					_excelRange.Style.Border.Top.Style = eppStyle;
					_excelRange.Style.Border.Top.Color.SetColor(color);
					break;

				case BorderIndex.Bottom:
					_excelRange.Style.Border.Bottom.Style = eppStyle;
					_excelRange.Style.Border.Bottom.Color.SetColor(color);
					break;

				// Both diagonals share one style and color, so setting one also changes the
				// other's appearance.
				case BorderIndex.DiagonalUp:
				case BorderIndex.DiagonalDown:
					_excelRange.Style.Border.Diagonal.Style = eppStyle;
					_excelRange.Style.Border.Diagonal.Color.SetColor(color);
					break;

				case BorderIndex.InsideVertical:
				case BorderIndex.InsideHorizontal:
					// EPPlus doesn't directly support inside borders, so apply a border around the range
					_excelRange.Style.Border.BorderAround(eppStyle, color);
					break;

				default:
					throw new ArgumentException("Unsupported border index", nameof(border));
			}
		}

		/// <summary>
		/// Converts from our BorderStyle enum to EPPlus ExcelBorderStyle
		/// </summary>
		private static ExcelBorderStyle ConvertToEppBorderStyle(BorderStyle style)
		{
			// Unknown styles clear the border rather than throw.
			return style switch
			{
				BorderStyle.None => ExcelBorderStyle.None,
				BorderStyle.Continuous => ExcelBorderStyle.Thin,
				BorderStyle.Dash => ExcelBorderStyle.Dashed,
				BorderStyle.DashDot => ExcelBorderStyle.DashDot,
				BorderStyle.DashDotDot => ExcelBorderStyle.DashDotDot,
				BorderStyle.Dot => ExcelBorderStyle.Dotted,
				BorderStyle.Double => ExcelBorderStyle.Double,
				BorderStyle.SlantDashDot => ExcelBorderStyle.None, // No exact match in EPPlus
				_ => ExcelBorderStyle.None
			};
		}

		/// <summary>
		/// Converts from EPPlus ExcelBorderStyle to our BorderStyle enum
		/// </summary>
		private static BorderStyle ConvertFromEppBorderStyle(ExcelBorderStyle style)
		{
			// Reading is lossy: Medium and Thick both come back as Continuous, and writing
			// Continuous gives Thin. Styles not listed, such as Hair, read as None.
			return style switch
			{
				ExcelBorderStyle.Thin or ExcelBorderStyle.Medium or ExcelBorderStyle.Thick => BorderStyle.Continuous,
				ExcelBorderStyle.Dashed => BorderStyle.Dash,
				ExcelBorderStyle.Dotted => BorderStyle.Dot,
				ExcelBorderStyle.Double => BorderStyle.Double,
				ExcelBorderStyle.DashDot => BorderStyle.DashDot,
				ExcelBorderStyle.DashDotDot => BorderStyle.DashDotDot,
				ExcelBorderStyle.None => BorderStyle.None,
				_ => BorderStyle.None
			};
		}

		/// <summary>
		/// Gets the rectangle (row, column, width, height) that defines a range
		/// </summary>
		private (int row, int column, int width, int height) GetRangeRectangle(IJetRange range)
		{
			// Width and height are inclusive counts: B2:D5 gives row 2, column 2, width 3 and
			// height 4.
			return (
				range.Row,
				range.Column,
				range.LastColumn - range.Column + 1,
				range.LastRow - range.Row + 1
			);
		}

		/// <summary>
		/// Determines if two rectangles intersect
		/// </summary>
		private bool RectanglesIntersect(
			(int row, int column, int width, int height) rect1,
			(int row, int column, int width, int height) rect2)
		{
			// Two rectangles intersect if and only if they intersect on both the X and Y axis
			return (rect1.row <= rect2.row + rect2.height - 1) &&
				   (rect1.row + rect1.height - 1 >= rect2.row) &&
				   (rect1.column <= rect2.column + rect2.width - 1) &&
				   (rect1.column + rect1.width - 1 >= rect2.column);
		}
		#endregion
	}
}
