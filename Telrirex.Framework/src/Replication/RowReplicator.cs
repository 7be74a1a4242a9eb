using System;
using System.Collections.Generic;
using GartaDex;
using Telrirex.Excel;
using Telrirex.Excel.Shared.Interfaces;

namespace Telrirex.Excel.Shared.Replication
{
	/// <summary>
	/// Repeats a template block of Info.Region rows downwards once per value, inserting whole rows
	/// below the template so existing cells shift rather than get overwritten. The row counterpart
	/// of <see cref="ColumnReplicator"/>.
	/// </summary>
	internal class RowReplicator : RangeReplicator, IDisposable
	{
		public List<RowReplicator> Children { get; private set; }

		public RowReplicator(IJetRange cell, bool preserveConditionalFormatting) : base((TelrirexRange)cell, preserveConditionalFormatting)
		{
			Children = new List<RowReplicator>();
		}

		public RowReplicator(IJetRange cell, bool requiresCalculation, bool preserveConditionalFormatting)
			: base((TelrirexRange)cell, requiresCalculation, preserveConditionalFormatting)
		{
			Children = new List<RowReplicator>();
		}

		protected override ReplicatorTypes ReplicatorType => ReplicatorTypes.Rows;

		/// <summary>
		/// Releases the replicator cell.
		/// </summary>
		public void Dispose()
		{
			Cell?.Dispose();
		}

		protected override void InsertCopyDestination(int count)
		{
			using (TelrirexRange top = GetTopmostRow()) using (TelrirexRange bottom = GetBottommostRow(count)) using (TelrirexRange destination = Worksheet.GetRange(top, bottom))
			{
				destination.InsertDown();
			}

			// Objects below the inserted rows move, so listeners are told where and how many.
			Mediator.Instance.NotifyAction(MediatorNotifications.InsertRows, Worksheet.Name, Cell.Row + Info.Region, count - Info.Region);
		}

		protected override TelrirexRange GetCopySource()
		{
			using (TelrirexRange topRow = Cell.EntireRow) using (TelrirexRange bottomCell = Cell.Offset(Info.Region - 1, 0)) using (TelrirexRange bottomRow = bottomCell.EntireRow)
			{
				return Worksheet.GetRange(topRow, bottomRow);
			}
		}

		protected override TelrirexRange GetCopyDestination(int regionsCopied, int regionsToCopy)
		{
			// Destination starts one region past the already copied ones and spans regionsToCopy
			// regions. With Cell.Row 2, Region 2, regionsCopied 0 and regionsToCopy 3, that is rows
			// 4 to 9.
			int topOffset = Cell.Row + regionsCopied * Info.Region;
			int bottomOffset = topOffset + Info.Region;
			using (TelrirexRange firstCell = Worksheet.Cell(bottomOffset, 1)) using (TelrirexRange topRow = firstCell.EntireRow)
			using (TelrirexRange lastCell = Worksheet.Cell(topOffset + (regionsToCopy + 1) * Info.Region - 1, 1)) using (TelrirexRange bottomRow = lastCell.EntireRow)
			{
				return Worksheet.GetRange(topRow, bottomRow);
			}
		}

		protected override TelrirexRange GetValuesDestination(int count)
		{
			using (TelrirexRange top = GetTopmostCell()) using (TelrirexRange bottom = GetBottommostCell(count))
			{
				return Worksheet.GetRange(top, bottom);
			}
		}

		protected override object[,] GetValuesToCopy(object[,] formulas, object[] values)
		{
			object[,] result = formulas;
			int row = result.GetLowerBound(0);
			int column = result.GetLowerBound(1);
			for (int i = 1; i < values.Length; i++)
			{
				// Places each value at the first row of its region; index 0 is skipped because the
				// template already holds the first value.
				result[i * Info.Region - (Info.Region - row), column] = values[i];
			}
			return result;
		}

		protected override TelrirexRange GetAutoTagDestination(int count)
		{
			// Column 1 only, from the first copy through the last inserted row; the template rows
			// themselves are not tagged.
			using (TelrirexRange top = Worksheet.Cell(Cell.Row + Info.Region, 1)) using (TelrirexRange bottom = Worksheet.Cell(Cell.Row + count - 1, 1))
			{
				return Worksheet.GetRange(top, bottom);
			}
		}

		protected override bool ExceedsExcelLimit(int count)
		{
			// 1048576 is the worksheet row limit.
			return Cell.Row + count > 1048576;
		}

		protected override bool MergedOutsideRegion()
		{
			using (TelrirexRange mergeArea = (TelrirexRange)Cell.MergeArea) using (TelrirexRange mergedRows = mergeArea.Rows)
			{
				// A merge taller than the region would be split by the row insert.
				return mergedRows.Count > Info.Region;
			}
		}

		protected override IEnumerable<TelrirexRange> GetCopySourceConditionalFormattingRanges(TelrirexWorksheet sheet, TelrirexRange source)
		{
			using (TelrirexRange start = sheet.Cell(source.Row, 1)) using (TelrirexRange end = GetLastCopySourceConditionalFormattingCell(sheet, source))
			using (TelrirexRange marker = sheet.GetRange(start, end))
			{
				List<TelrirexRange> result = new List<TelrirexRange>();
				foreach (TelrirexRange cell in marker.Cells)
				{
					using (cell)
					{
						// Only the first row of the source is scanned; each formatted cell becomes a
						// column strip of the source's full height, widened to the end of a merge.
						if (cell.Row == source.Row && cell.ContainsConditionalFormat)
						{
							int column = cell.Column;
							if (cell.IsMergedCell)
							{
								using (TelrirexRange mergeArea = (TelrirexRange)cell.MergeArea)
								{
									column = mergeArea.LastColumn;
								}
							}

							using (TelrirexRange stripStart = sheet.Cell(source.Row, cell.Column)) using (TelrirexRange stripEnd = sheet.Cell(source.LastRow, column))
							{
								result.Add(sheet.GetRange(stripStart, stripEnd));
							}
						}
					}
				}
				return result;
			}
		}

		protected override TelrirexRange GetCopyDestinationConditionalFormattingRange(TelrirexWorksheet sheet, TelrirexRange conditionalFormattingSource, TelrirexRange destination)
		{
			using (TelrirexRange start = sheet.Cell(conditionalFormattingSource.Row, conditionalFormattingSource.Column))
			using (TelrirexRange end = sheet.Cell(destination.LastRow, conditionalFormattingSource.LastColumn))
			{
				return sheet.GetRange(start, end);
			}
		}

		protected override void NotifyCopy(int count)
		{
			Mediator.Instance.NotifyAction(MediatorNotifications.CopyRows, Worksheet.Name, Cell.Row, Info.Region, count, Cell.Column);
		}

		private TelrirexRange GetTopmostCell()
		{
			return Cell.Offset(Info.Region, 0);
		}

		private TelrirexRange GetBottommostCell(int count)
		{
			return Cell.Offset(count - 1, 0);
		}

		private TelrirexRange GetTopmostRow()
		{
			using (TelrirexRange topCell = GetTopmostCell())
			{
				return topCell.EntireRow;
			}
		}

		private TelrirexRange GetBottommostRow(int count)
		{
			using (TelrirexRange bottomCell = GetBottommostCell(count))
			{
				return bottomCell.EntireRow;
			}
		}

		/// <summary>
		/// Scans columns right of the used range until a column has no conditional format in the
		/// source's first row, because formatting can extend past the used range. It stops at
		/// 16384, the worksheet column limit, and steps back one column when the last one checked
		/// was empty.
		/// </summary>
		private TelrirexRange GetLastCopySourceConditionalFormattingCell(TelrirexWorksheet sheet, TelrirexRange source)
		{
			bool foundFormatting;
			int lastColumn;
			using (TelrirexRange usedRange = sheet.UsedRange)
			{
				lastColumn = usedRange.LastColumn;
			}

			do
			{
				lastColumn += 1;
				using (TelrirexRange cell = sheet.Cell(source.Row, lastColumn))
				{
					foundFormatting = cell.ContainsConditionalFormat;
				}
			} while (foundFormatting && lastColumn < 16384);
			if (!foundFormatting)
			{
				lastColumn -= 1;
			}

			return sheet.Cell(source.Row, lastColumn);
		}
	}
}
