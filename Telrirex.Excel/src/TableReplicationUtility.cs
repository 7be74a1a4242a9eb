/*
 * Inserts the rows and columns a replicated table needs around its anchor cell, and builds the
 * sheet ranges around that anchor. Row 1 holds per-column tags and column A holds per-row tags. A
 * table of columnCount columns spans rightward from the anchor's column, and rowCount data rows
 * sit below the anchor's row. ExpandColumns and ExpandRows first count cells already tagged
 * "AutoTable" just past the anchor and insert only the remainder, while ExpandTotal adds and tags
 * one row below the table address. Each insertion is reported through Mediator with the sheet
 * name, first index and count.
 */
using System;
using System.Linq;
using Telrirex.Excel.Shared.Interfaces;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Excel
{
    internal static class TableReplicationUtility
    {
        /// <summary>
        /// Writes all headers in one array assignment to Formula, across the anchor's row starting
        /// at the anchor's column. For example, anchor C5 with columnCount 3 gives the span C5 to
        /// E5, which receives headers[0] to headers[2].
        /// </summary>
        public static void AddHeaders(JetWorksheet worksheet, JetRange tableCell, StringCollection headers, int columnCount)
        {
            if (worksheet == null) throw new ArgumentNullException("worksheet");
            if (tableCell == null) throw new ArgumentNullException("tableCell");
            if (headers == null) throw new ArgumentNullException("headers");
            if (columnCount < 0) throw new ArgumentOutOfRangeException("columnCount");

            var tableRow = tableCell.Row;
            var firstColumn = tableCell.Column;
            // Both ends share tableRow. The end column is firstColumn + columnCount - 1, so the
            // anchor column counts as the first header cell.
            string rangeAddress = ExcelReference.GetString(string.Empty, tableRow, firstColumn, true, true) + ":" +
                                  ExcelReference.GetString(string.Empty, tableRow, firstColumn + columnCount - 1, true, true);
            using (JetRange headerRange = worksheet.GetRange(rangeAddress))
            {
                headerRange.Formula = headers.ToArray();
            }
        }

        /// <summary>
        /// Makes room for the columnCount - 1 columns to the right of the anchor. It skips leading
        /// columns whose row-1 cell is already tagged AutoTable and shifts the rest in a block that
        /// covers rows 1 to the last used row.
        /// </summary>
        public static void ExpandColumns(JetWorksheet worksheet, JetRange tableCell, int columnCount)
        {
            if (worksheet == null) throw new ArgumentNullException("worksheet");
            if (tableCell == null) throw new ArgumentNullException("tableCell");
            if (columnCount < 0) throw new ArgumentOutOfRangeException("columnCount");

            // The check above already rejects negatives, so this only catches zero, and it returns
            // before any range is read.
            if (columnCount <= 0)
                return;

            // The anchor column already belongs to the table, so insertion starts one column to
            // its right. With columnCount 1, firstColumn exceeds lastColumn, and the check after
            // the scan returns without inserting.
            var firstColumn = tableCell.Column + 1;
            var lastColumn = tableCell.Column + columnCount - 1;
            // 16384 is the Excel column limit. The message receives the anchor's relative address
            // plus both the row and column limits.
            if (lastColumn > 16384)
            {
                var message = string.Format(StringResources.ReplicatorExceedsExcelRangeLimitsMessage, tableCell.GetAddress(AddressMode.Relative, false), 1048576, 16384);
                throw new BelroTiaException(message);
            }

            var firstRow = 1;
            string rangeAddress = ExcelReference.GetString(string.Empty, firstRow, firstColumn, true, true) + ":" +
                                  ExcelReference.GetString(string.Empty, firstRow, lastColumn, true, true);
            var emptyColumns = 0;
            using (var range = worksheet.GetRange(rangeAddress))
            {
                // ValueList is indexed here as a 1-based [row, column] array, so GetLength(1) is
                // the number of columns despite the name lastRow.
                var values = range.ValueList;
                var lastRow = values.GetLength(1);
                // Counts only the leading run of tagged cells. The first untagged cell ends the
                // scan, so a tagged cell after a gap is not counted.
                for (var index = 1; index <= lastRow; index++)
                {
                    if (!JetTags.ValueContainsTag(Convert.ToString(values[firstRow, index]), "AutoTable"))
                        break;
                    emptyColumns = index;
                }
            }

            // Example: anchor in column C with columnCount 5 gives columns 4 to 7. If D1 and E1
            // are tagged, emptyColumns is 2 and insertColumn is 6, so F to G is inserted. If all
            // four are tagged, 4 + 4 > 7 and nothing is inserted.
            if (firstColumn + emptyColumns > lastColumn)
                return;

            // The used range's last row bounds the block given to InsertRight, so every used row
            // from row 1 down moves together.
            using (var range = worksheet.UsedRange)
            {
                var insertColumn = firstColumn + emptyColumns;
                rangeAddress = ExcelReference.GetString(string.Empty, firstRow, insertColumn, true, true) + ":" +
                               ExcelReference.GetString(string.Empty,  range.LastRow, lastColumn, true, true);
                using (var insertRange = worksheet.GetRange(rangeAddress))
                {
                    insertRange.InsertRight();
                    // The notification carries the first inserted column and the count, which is 6
                    // and 2 in the example above.
                    Mediator.Instance.NotifyAction(MediatorNotifications.InsertColumns, worksheet.Name, insertColumn, lastColumn - insertColumn + 1);
                }
            }
        }

        /// <summary>
        /// Inserts whole sheet rows for the rowCount data rows below the anchor. It skips leading
        /// rows whose column-A cell is already tagged AutoTable.
        /// </summary>
        public static void ExpandRows(JetWorksheet worksheet, JetRange tableCell, int rowCount)
        {
            if (worksheet == null) throw new ArgumentNullException("worksheet");
            if (tableCell == null) throw new ArgumentNullException("tableCell");
            if (rowCount < 0) throw new ArgumentOutOfRangeException("rowCount");

            // The data rows are anchor row + 1 through anchor row + rowCount. With rowCount 0,
            // firstRow exceeds lastRow; there is no early return, so the scan still runs, but the
            // check after it returns.
            var firstRow = tableCell.Row + 1;
            var lastRow = tableCell.Row + rowCount;
            // 1048576 is the Excel row limit. The message uses the same format and arguments as in
            // ExpandColumns.
            if (lastRow > 1048576)
            {
                var message = string.Format(StringResources.ReplicatorExceedsExcelRangeLimitsMessage, tableCell.GetAddress(AddressMode.Relative, false), 1048576, 16384);
                throw new BelroTiaException(message);
            }

            const int firstColumn = 1;
            string rangeAddress = ExcelReference.GetString(string.Empty, firstRow, firstColumn, true, true) + ":" + 
                                  ExcelReference.GetString(string.Empty, lastRow, firstColumn, true, true);

            var emptyRows = 0;
            using (var range = worksheet.GetRange(rangeAddress))
            {
                var values = range.ValueList;
                // GetLength(0) is the number of rows in the single-column array read from column
                // A.
                var rowCountValues = values.GetLength(0);
                for (var index = 1; index <= rowCountValues; index++)
                {
                    if (!JetTags.ValueContainsTag(Convert.ToString(values[index, 1]), "AutoTable"))
                        break;
                    emptyRows = index;

                }
            }

            // Example: anchor row 5 with rowCount 4 covers rows 6 to 9. If only A6 is tagged,
            // emptyRows is 1 and insertRow is 7, so rows 7:9 are inserted and 7 and 3 are
            // reported.
            if (firstRow + emptyRows > lastRow)
                return;

            var insertRow = firstRow + emptyRows;
            // A row-only address such as "7:9" selects entire rows, whereas ExpandColumns inserts
            // a block bounded by the used rows.
            rangeAddress = string.Format("{0}:{1}", insertRow, lastRow);
            using (var range = worksheet.GetRange(rangeAddress))
            {
                range.InsertDown();
                Mediator.Instance.NotifyAction(MediatorNotifications.InsertRows, worksheet.Name, insertRow, lastRow - insertRow + 1);
            }
        }

        /// <summary>
        /// Returns the same row-1 span that ExpandColumns scans for AutoTable tags, or null when
        /// columnCount is 0 or 1 because no columns lie past the anchor. The range is not disposed
        /// here, so the caller must dispose it.
        /// </summary>
        public static JetRange GetAutoColumnsTagRange(JetWorksheet worksheet, JetRange tableCell, int columnCount)
        {
            if (worksheet == null)
                throw new ArgumentNullException("worksheet");

            if (tableCell == null)
                throw new ArgumentNullException("tableCell");

            if (columnCount < 0)
                throw new ArgumentOutOfRangeException("columnCount");

            var firstColumn = tableCell.Column + 1;
            var lastColumn = tableCell.Column + columnCount - 1;
            if (firstColumn > lastColumn)
                return null;

            const int firstRow = 1;
            var rangeAddress = ExcelReference.GetString(string.Empty, firstRow, firstColumn, true, true) + ":" +
                               ExcelReference.GetString(string.Empty, firstRow, lastColumn, true, true);
            return worksheet.GetRange(rangeAddress);
        }

        /// <summary>
        /// Returns the column-A cells of the data rows that ExpandRows scans, or null when rowCount
        /// is 0. As with the column version, the caller must dispose the result.
        /// </summary>
        public static JetRange GetAutoRowsTagRange(JetWorksheet worksheet, JetRange tableCell, int rowCount)
        {
            if (worksheet == null)
                throw new ArgumentNullException("worksheet");

            if (tableCell == null)
                throw new ArgumentNullException("tableCell");

            if (rowCount < 0)
                throw new ArgumentOutOfRangeException("rowCount");

            var firstRow = tableCell.Row + 1;
            var lastRow = tableCell.Row + rowCount;
            if (firstRow > lastRow)
                return null;

            const int firstColumn = 1;
            var rangeAddress = ExcelReference.GetString(string.Empty, firstRow, firstColumn, true, true) + ":" +
                               ExcelReference.GetString(string.Empty, lastRow, firstColumn, true, true);
            return worksheet.GetRange(rangeAddress);
        }

        /// <summary>
        /// Covers row 1 from the anchor's column across columnCount columns, including the anchor
        /// column. When columnCount is 0 only the single row-1 cell above the anchor is returned.
        /// </summary>
        public static JetRange GetFitTagRange(JetWorksheet worksheet, JetRange tableCell, int columnCount)
        {
            if (worksheet == null) throw new ArgumentNullException("worksheet");
            if (tableCell == null) throw new ArgumentNullException("tableCell");
            if (columnCount < 0) throw new ArgumentOutOfRangeException("columnCount");

            var firstRow = 1;
            var firstColumn = tableCell.Column;
            var rangeAddress = ExcelReference.GetString(string.Empty, firstRow, firstColumn, true, true);
            if (columnCount > 0)
                rangeAddress += ":" + ExcelReference.GetString(string.Empty, firstRow, firstColumn + columnCount - 1, true, true);
            return worksheet.GetRange(rangeAddress);
        }

        /// <summary>
        /// Starts one row below the anchor and ends at row anchor + rowCount + 1, so it covers
        /// rowCount + 1 rows. For example, anchor C5 with rowCount 4 and columnCount 3 gives C6 to
        /// E10. When columnCount is 0 the result is the single cell C6, whatever rowCount is.
        /// </summary>
        public static JetRange GetDataRange(JetWorksheet worksheet, JetRange tableCell, int rowCount, int columnCount)

        {
            if (worksheet == null) throw new ArgumentNullException("worksheet");
            if (tableCell == null) throw new ArgumentNullException("tableCell");
            if (rowCount < 0) throw new ArgumentOutOfRangeException("rowCount");
            if (columnCount < 0) throw new ArgumentOutOfRangeException("columnCount");

            var firstRow = tableCell.Row + 1;
            var firstColumn = tableCell.Column;
            var rangeAddress = ExcelReference.GetString(string.Empty, firstRow, firstColumn, true, true);
            if (columnCount > 0)
                rangeAddress += ":" + ExcelReference.GetString(string.Empty, firstRow + rowCount, firstColumn + columnCount - 1, true, true);
            return worksheet.GetRange(rangeAddress);
        }

        /// <summary>
        /// Builds only an address string and opens no range. It spans from the anchor to row anchor
        /// + rowCount + 1 and column anchor + columnCount - 1, so C5 with 4 rows and 3 columns
        /// gives C5 to E10. When columnCount is 0 the address is the anchor alone.
        /// </summary>
        public static string GetTableAddress(JetRange tableCell, int rowCount, int columnCount)
        {
            if (tableCell == null)
                throw new ArgumentNullException(nameof(tableCell));

            if (rowCount < 0)
                throw new ArgumentOutOfRangeException(nameof(rowCount));

            if (columnCount < 0)
                throw new ArgumentOutOfRangeException(nameof(columnCount));

            var address = ExcelReference.GetString(string.Empty, tableCell.Row, tableCell.Column, true, true);
            if (columnCount > 0)
                address += ":" + ExcelReference.GetString(string.Empty, tableCell.Row + rowCount + 1,
                                   tableCell.Column + columnCount - 1, true, true);
            return address;
        }

        /// <summary>
        /// Adds a total row just below the table address by shifting cells down to its left and
        /// right but not under the table's own columns, then tags that row's column-A cell. For
        /// example, a table ending at row 10 in columns C to E gets row 11: A11:B11 moves down, and
        /// so does F11 onward if the used range extends past E.
        /// </summary>
        public static void ExpandTotal(JetWorksheet worksheet, JetRange tableCell, int rowCount, int columnCount)
        {
            // One ArgumentNullException with no parameter name covers both arguments.
            if (worksheet == null || tableCell == null)
                throw new ArgumentNullException();

            if (rowCount < 0)
                throw new ArgumentOutOfRangeException(nameof(rowCount));

            if (columnCount < 0)
                throw new ArgumentOutOfRangeException(nameof(columnCount));

            var tableAddress = GetTableAddress(tableCell, rowCount, columnCount);
            using (var range = worksheet.GetRange(tableAddress))
            {
                using (var usedRange = worksheet.UsedRange)
                {
                    var tableLastRow = range.LastRow;
                    var startAddress = ExcelReference.GetString(string.Empty, tableLastRow + 1, 1, true, true);
                    // Math.Max keeps the end column at 1 or more. When the table starts in column
                    // A, the left block is just column A, which then lies under the table.
                    var endAddress = ExcelReference.GetString(string.Empty, tableLastRow + 1, Math.Max(1, range.Column - 1), true, true);
                    var restOfTotalRowAddress =
                        ExcelReference.GetString(string.Empty, tableLastRow + 1, range.LastColumn + 1, true, true);
                    using (var startTotalCell = worksheet.GetRange(startAddress))
                    {
                        // The AutoTable tag on the column-A cell marks the total row as already
                        // made, so a repeat call with the same sizes skips every insertion.
                        if (!startTotalCell.ContainsTag("AutoTable"))
                        {
                            using (var firstTotalRange = worksheet.GetRange(startAddress + ":" + endAddress))
                            {
                                firstTotalRange.InsertDown();
                            }

                            // usedRange was obtained before the left-hand insertion. Its
                            // LastColumn decides whether any cells to the right of the table must
                            // also move down.
                            if (usedRange.LastColumn > range.LastColumn)
                            {
                                var endTotalAddress = ExcelReference.GetString(string.Empty, tableLastRow + 1, usedRange.LastColumn, true, true);
                                using (var restOfTotalRange = worksheet.GetRange(restOfTotalRowAddress + ":" + endTotalAddress))
                                {
                                    restOfTotalRange.InsertDown();
                                }

                            }

                            using (var totalTagCell = worksheet.Cell(tableLastRow + 1, 1))
                            {
                                totalTagCell.AddTag("AutoTable");
                            }

                            // The total row is reported as one inserted row at tableLastRow + 1,
                            // even though only the cells outside the table's columns were shifted.
                            Mediator.Instance.NotifyAction(MediatorNotifications.InsertRows, worksheet.Name, tableLastRow + 1, 1);
                        }
                    }
                }
            }
        }
    }
}
