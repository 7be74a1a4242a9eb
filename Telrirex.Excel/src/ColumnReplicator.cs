/*
 * Expands a replicator cell sideways: its block of Info.Region columns is repeated once per extra
 * value, and RangeReplicator calls the overrides here to insert columns, copy the source block,
 * write values and tag the new columns. Column positions and ranges are computed here. Conditional
 * formatting can be rebuilt in strips that run down from row 1 past the used range. Each insert or
 * copy is reported to Mediator so that other objects can update their positions.
 */
using GartaDex;
using GartaDex.Resources;
using System.Collections.Generic;

namespace Telrirex.Excel
{
	internal class ColumnReplicator : RangeReplicator
	{
		public List<ColumnReplicator> Children { get; private set; }

		public ColumnReplicator(TelrirexRange cell, bool preserveConditionalFormatting) : base(cell, preserveConditionalFormatting)
		{
			Children = new List<ColumnReplicator>();
		}

		public ColumnReplicator(TelrirexRange cell, bool requiresCalculation, bool preserveConditionalFormatting)
			: base(cell, requiresCalculation, preserveConditionalFormatting)
		{
			Children = new List<ColumnReplicator>();
		}

		protected override ReplicatorTypes ReplicatorType => ReplicatorTypes.Columns;

		protected override void InsertCopyDestination(int count)
		{
			// Inserts whole columns from the one after the template block to the last expanded
			// column. For example, with Column 3, Region 2 and count 6, columns 5 to 8 are
			// inserted, which is the count - Region reported below.
			using (TelrirexRange left = GetLeftmostColumn()) using (TelrirexRange right = GetRightmostColumn(count)) using (TelrirexRange destination = Worksheet.GetRange(left, right))
			{
				destination.InsertRight();
			}

			// we cannot insert cells without updating positions of objects,
			// thus this notification is necessary.
			Mediator.Instance.NotifyAction(MediatorNotifications.InsertColumns, Worksheet.Name, Cell.Column + Info.Region, count - Info.Region);
		}

		protected override TelrirexRange GetCopySource()
		{
			// The intermediate ranges are disposed here. The returned range belongs to the caller.
			using (TelrirexRange leftColumn = Cell.EntireColumn) using (TelrirexRange rightCell = Cell.Offset(0, Info.Region - 1)) using (TelrirexRange rightColumn = rightCell.EntireColumn)
			{
				return Worksheet.GetRange(leftColumn, rightColumn);
			}
		}

		protected override TelrirexRange GetCopyDestination(int regionsCopied, int regionsToCopy)
		{
			// The batch starts one region past those already filled. For example, with Column 3,
			// Region 2, regionsCopied 0 and regionsToCopy 4, the destination is columns 5 to 3 +
			// 5*2 - 1 = 12, which is four blocks of two.
			int leftOffset = Cell.Column + regionsCopied * Info.Region;
			int rightOffset = leftOffset + Info.Region;
			using (TelrirexRange firstColumn = Worksheet.Cell(1, rightOffset)) using (TelrirexRange leftColumn = firstColumn.EntireColumn)
			using (TelrirexRange lastColumn = Worksheet.Cell(1, leftOffset + (regionsToCopy + 1) * Info.Region - 1)) using (TelrirexRange rightColumn = lastColumn.EntireColumn)
			{
				return Worksheet.GetRange(leftColumn, rightColumn);
			}
		}

		protected override TelrirexRange GetValuesDestination(int count)
		{
			using (TelrirexRange left = GetLeftmostCell()) using (TelrirexRange right = GetRightmostCell(count))
			{
				return Worksheet.GetRange(left, right);
			}
		}

		protected override object[,] GetValuesToCopy(object[,] formulas, object[] values)
		{
			// The formulas array is changed in place and returned. Index 0 of values is never
			// written here.
			object[,] result = formulas;
			int row = result.GetLowerBound(0);
			int column = result.GetLowerBound(1);
			for (int i = 1; i < values.Length; i++)
			{
				// Maps value i to column (i - 1) * Region + lower bound, because the destination
				// starts one region after Cell. With Region 2 and a lower bound of 1, values[1]
				// goes to column 1 and values[2] to column 3.
				result[row, i * Info.Region - (Info.Region - column)] = values[i];
			}
			return result;
		}

		protected override TelrirexRange GetAutoTagDestination(int count)
		{
			using (TelrirexRange left = Worksheet.Cell(1, Cell.Column + Info.Region)) using (TelrirexRange right = Worksheet.Cell(1, Cell.Column + count - 1))
			{
				return Worksheet.GetRange(left, right);
			}
		}

		protected override bool ExceedsExcelLimit(int count)
		{
			// 16384 is Excel's column count per sheet.
			return Cell.Column + count > 16384;
		}

		protected override bool MergedOutsideRegion()
		{
			// A merge wider than the region cannot be repeated block by block.
			using (TelrirexRange mergeArea = (TelrirexRange)Cell.MergeArea) using (TelrirexRange mergedColumns = mergeArea.Columns)
			{
				return mergedColumns.Count > Info.Region;
			}
		}

		protected override IEnumerable<TelrirexRange> GetCopySourceConditionalFormattingRanges(TelrirexWorksheet sheet, TelrirexRange source)
		{
			using (TelrirexRange start = sheet.Cell(1, source.Column)) using (TelrirexRange end = GetLastCopySourceConditionalFormattingCell(sheet, source))
			using (TelrirexRange marker = sheet.GetRange(start, end))
			{
				List<TelrirexRange> result = new List<TelrirexRange>();
				// Each cell with conditional formatting gives one strip across all source columns,
				// deepened to the merge area's last row. The caller disposes every returned range.
				foreach (TelrirexRange cell in marker.Cells)
				{
					using (cell)
					{
						if (cell.ContainsConditionalFormat)
						{
							TelrirexRange stripStart = sheet.Cell(cell.Row, source.Column);
							int row = cell.Row;
							TelrirexRange stripEnd;
							if (cell.IsMergedCell)
							{
								using (TelrirexRange mergeArea = (TelrirexRange)cell.MergeArea)
								{
									row = mergeArea.LastRow;
								}
							}

							stripEnd = sheet.Cell(row, source.LastColumn);
							
							try
							{
								result.Add(sheet.GetRange(stripStart, stripEnd));
							}
							finally
							{
								stripStart?.Dispose();
								stripEnd?.Dispose();
							}
						}
					}
				}
				return result;
			}
		}

		protected override TelrirexRange GetCopyDestinationConditionalFormattingRange(TelrirexWorksheet sheet, TelrirexRange conditionalFormattingSource, TelrirexRange destination)
		{
			// Keeps the strip's rows and widens it to the destination's last column.
			using (TelrirexRange start = sheet.Cell(conditionalFormattingSource.Row, conditionalFormattingSource.Column))
			using (TelrirexRange end = sheet.Cell(conditionalFormattingSource.LastRow, destination.LastColumn))
			{
				return sheet.GetRange(start, end);
			}
		}

		protected override void NotifyCopy(int count)
		{
			Mediator.Instance.NotifyAction(MediatorNotifications.CopyColumns, Worksheet.Name, Cell.Column, Info.Region, count, Cell.Row);
		}

		private TelrirexRange GetLeftmostCell()
		{
			// First column after the template block.
			return Cell.Offset(0, Info.Region);
		}

		private TelrirexRange GetRightmostCell(int count)
		{
			// Last column of the whole expansion.
			return Cell.Offset(0, count - 1);
		}

		private TelrirexRange GetLeftmostColumn()
		{
			using (TelrirexRange leftCell = GetLeftmostCell())
			{
				return leftCell.EntireColumn;
			}
		}

		private TelrirexRange GetRightmostColumn(int count)
		{
			using (TelrirexRange rightCell = GetRightmostCell(count))
			{
				return rightCell.EntireColumn;
			}
		}

		private TelrirexRange GetLastCopySourceConditionalFormattingCell(TelrirexWorksheet sheet, TelrirexRange source)
		{
			bool foundFormatting = true;
			// Starts below the used range, since conditional formatting can reach past it. For
			// example, if LastRow is 10 and rows 11 and 12 have formatting but 13 does not, rows
			// 11 to 13 are checked and 12 is returned.
			int lastRow = sheet.UsedRange.LastRow;
			do
			{
				lastRow += 1;
				foundFormatting = false;
				for (int column = source.Column; column <= source.LastColumn; column++)
				{
                    using (TelrirexRange cell = sheet.Cell(lastRow, column))
                    {
                        if (cell.ContainsConditionalFormat)
                        {
                            foundFormatting = true;
                            break;
                        }
                    }
                }
			} while (foundFormatting && lastRow < 1048576);
			// The last row checked had no formatting, so it steps back one. When the loop stops at
			// the 1048576-row limit, the row is kept.
			if (!foundFormatting)
			{
				lastRow -= 1;
			}

			return sheet.Cell(lastRow, source.LastColumn);
		}
	}
}
