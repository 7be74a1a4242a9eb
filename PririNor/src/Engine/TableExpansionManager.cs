/*
 * Expands a table function cell into an Excel table. It evaluates the cell, reads a
 * two-dimensional result from ExecutionContext.LastResult, and inserts columns and then rows to
 * make room. It then writes the headers and cell values or formulas, and adds a styled table with
 * an optional totals row. InsertedRows and InsertedColumns remember how much space has been
 * inserted for each template row and column. A later table cell from the same template row or
 * column therefore only inserts what is still missing. The table name is made unique across the
 * workbook's tables and names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telrirex.Functions;
using PririNor.EPPlus;
using PririNor.Extensions;
using PririNor.Models;
using GartaDex;
using GartaDex.Resources;
using OfficeOpenXml;
using OfficeOpenXml.FormulaParsing;
using OfficeOpenXml.Table;

namespace PririNor.Engine
{
    internal class TableExpansionManager
    {
        private ExcelWorksheet Worksheet { get; }

        /// <summary>
        /// Contains the rows that have been inserted for a given offset.
        /// </summary>
        private Dictionary<int, int> InsertedRows { get; } = new Dictionary<int, int>();

        /// <summary>
        /// Contains the columns that have been inserted for a given offset.
        /// </summary>
        private Dictionary<int, int> InsertedColumns { get; } = new Dictionary<int, int>();

        public TableExpansionManager(ExcelWorksheet worksheet)
        {
            Worksheet = worksheet ?? throw new ArgumentNullException(nameof(worksheet));
        }

        public void ExpandTableCell(FunctionModel tableCell, int mappedRow, int mappedColumn)
        {
            if (tableCell == null)
            {
                throw new ArgumentNullException(nameof(tableCell));
            }

            if (tableCell.Type != FunctionType.Table)
            {
                throw new InvalidOperationException("The function: tableCell must be a table cell.");
            }

            // Mapped coordinates are 1-based worksheet positions.
            if (mappedRow < 1)
            {
                throw new ArgumentException(nameof(mappedRow));
            }

            if (mappedColumn < 1)
            {
                throw new ArgumentException(nameof(mappedColumn));
            }

            ExcelCalculationOption option = new ExcelCalculationOption {AllowCirculareReferences = true};
            Worksheet.Cells[mappedRow, mappedColumn].CalculateUtil(option, false);
            object[,] results = ExecutionContext.Instance.LastResult as object[,];

            // A result that is not a two-dimensional array writes nothing, and no space is
            // inserted.
            if (results == null)
            {
                return;
            }

            int columns = results.GetLength(1);
            int rows = results.GetLength(0);

            NLFunction nlTableCellFunction = ExecutionContext.Instance.LastFunction as NLFunction;

            bool hideTotals = nlTableCellFunction.HideTableTotals;

            // An empty result still gets one blank data row, so the table has a body under its
            // headers.
            if (rows == 0)
            {
                results = new object[1, columns];
                rows = 1;
            }

            InsertTableColumns(tableCell, columns, mappedColumn);
            InsertTableRows(tableCell, rows, hideTotals, mappedRow);

            for (int column = mappedColumn; column < mappedColumn + columns; column++)
            {
                // Headers go in the table cell's own row, using the zero-based column index.
                Worksheet.Cells[mappedRow, column].Value = GetHeader(nlTableCellFunction, column - mappedColumn);
            }

            string tableName = GetValidTableName(nlTableCellFunction.TableObjectName);

            // The range covers the header row plus the data rows. For example, mappedRow 4,
            // mappedColumn 2, 3 rows and 2 columns give B4:C7.
            ExcelRange excelRange = Worksheet.Cells[mappedRow, mappedColumn, mappedRow + rows, mappedColumn + columns - 1];
            ExcelTable table = Worksheet.Tables.Add(excelRange, tableName);
            table.TableStyle = TableStyles.Medium2;
            table.ShowTotal = !hideTotals;

            // The totals label is set in the first column only when the table has more than one
            // column.
            if (table.ShowTotal && table.Columns.Count > 1)
            {
                table.Columns.First().TotalsRowLabel = StringResources.TotalsRowLabel;
            }

            for (int column = mappedColumn; column < mappedColumn + columns; column++)
            {
                LogBuilder.WriteMessage(LogLevel.All, "Evaluating column " + column);
                // Despite its name, row is the zero-based column index into the results and into
                // TableColumnTypes.
                int row = column - mappedColumn;

                NumberFormats format = nlTableCellFunction.TableColumnTypes[row];

                for (int tableRow = mappedRow + 1; tableRow <= mappedRow + rows; tableRow++)
                {
                    ExcelRange currentCell = Worksheet.Cells[tableRow, column];
                    // The first data row sits one row below the header, so tableRow mappedRow+1
                    // reads results row 0.
                    object value = results[tableRow - mappedRow - 1, row];
                    
                    // A string starting with "=" becomes a formula only if it is valid and
                    // converts to the invariant form. Otherwise it is stored as text with a quote
                    // prefix, so it is shown literally rather than evaluated.
                    if (value is string s && s.StartsWith("="))
                    {
                        if (s.IsValidFormula() &&
                            ExecutionContext.Instance.TryConvertNpFormulaToInvariant(s, tableName, out string invariantFormula))
                        {
                            currentCell.Formula = invariantFormula;
                        }
                        else
                        {
                            currentCell.Value = s;
                            currentCell.Style.QuotePrefix = true;
                        }
                    }
                    else
                    {
                        currentCell.Value = value;
                    }

                    // Only the Accounting format is kept, and every other column type is written
                    // with the General format.
                    currentCell.Style.Numberformat.Format = format == NumberFormats.Accounting
                        ? ExcelReference.GetExcelNumberFormat(format)
                        : ExcelReference.GetExcelNumberFormat(NumberFormats.General);
                }

                if (hideTotals)
                {
                    continue;
                }
                
                // Percent columns total with Sum. The last column, unless it is a percent column,
                // totals with Count. Other columns get no totals function.
                if (format == NumberFormats.Percent)
                {
#pragma warning disable 618
                    table.Columns[row].TotalsRowFunction = RowFunctions.Sum;
#pragma warning restore 618
                }
                else if (row == columns - 1)
                {
#pragma warning disable 618
                    table.Columns[row].TotalsRowFunction = RowFunctions.Count;
#pragma warning restore 618
                }
            }

            // AutoFitColumns is given a minimum width of 0 and fits across the table range.
            excelRange.AutoFitColumns(0);
        }

        private void InsertTableColumns(FunctionModel tableCell, int columnCount, int mappedColumn)
        {
            // The table cell already occupies one column, so one fewer is inserted. For example, a
            // first cell needing 4 columns inserts 3. A later cell in the same template column
            // needing 5 inserts 2 more, placed after the 3 already inserted. A later cell needing
            // 2 inserts none.
            int insertColumns = columnCount - 1;
            int insertColumnPostition = mappedColumn + 1;
                       
            if (InsertedColumns.ContainsKey(tableCell.Column))
            {
                int previousInserts = InsertedColumns[tableCell.Column];
                insertColumns = Math.Max(0, insertColumns - previousInserts);
                InsertedColumns[tableCell.Column] = previousInserts + insertColumns;
                insertColumnPostition += previousInserts;
            }
            else
            {
                InsertedColumns.Add(tableCell.Column, insertColumns);
            }

            var hostCell = Worksheet.Cells[1, mappedColumn];
            // The host column's row 1 is tagged "Fit" even when no columns are inserted.
            hostCell.Value = JetTags.AddTag(hostCell.Value?.ExtractString(), "Fit", false);

            if (insertColumns > 0)
            {
                Worksheet.InsertColumn(insertColumnPostition, insertColumns);

                for (int i = 0; i < insertColumns; i++)
                {
                    // Inserted columns get both the "AutoTable" and "Fit" tags in row 1.
                    var instanceCell = Worksheet.Cells[1, insertColumnPostition + i];
                    string value = JetTags.AddTag(instanceCell.Value?.ExtractString(), "AutoTable", false);
                    instanceCell.Value = JetTags.AddTag(value, "Fit", false);
                }

                // The recorded width is the inserted columns plus the table cell's own column.
                ExpansionSummary columnExpansionSummary = new ExpansionSummary(tableCell.Column, 1, 0, insertColumns + 1);
                ExecutionContext.Instance.SheetSummaries[Worksheet.Name].AddColumnExpansionSummary(columnExpansionSummary);
            }
        }

        private void InsertTableRows(FunctionModel tableCell, int rowCount, bool hideTotals, int mappedRow)
        {
            if (!hideTotals)
            {
                // One extra row is reserved for the totals row whenever totals are shown.
                rowCount += 1;
            }

            int insertRowPostition = mappedRow + 1;

            if (InsertedRows.ContainsKey(tableCell.Row))
            {
                int previousInserts = InsertedRows[tableCell.Row];
                rowCount = Math.Max(0, rowCount - previousInserts);
                InsertedRows[tableCell.Row] = previousInserts + rowCount;
                // Rows inserted earlier for this template row already lie below the table cell, so
                // new rows go after them and only the shortfall is added.
                insertRowPostition += previousInserts;
            }
            else
            {
                InsertedRows.Add(tableCell.Row, rowCount);
            }

            if (rowCount > 0)
            {
                //Excel has a limit on the number of rows thats can be inserted at a time.
                int rows = rowCount;
                while (rows > 0)
                {
                    // Rows are inserted in batches of at most 1024 at the same position. For
                    // example, 2500 rows go in as 1024, 1024 and 452.
                    int rowsToInsert = Math.Min(1024, rows);
                    Worksheet.InsertRow(insertRowPostition, rowsToInsert);
                    rows -= rowsToInsert;
                }

                for (int i = 0; i < rowCount; i++)
                {

                    var instanceCell = Worksheet.Cells[insertRowPostition + i, 1];
                    instanceCell.Value = JetTags.AddTag(instanceCell.Value?.ExtractString(), "AutoTable", false);
                }

                // The recorded height is the inserted rows plus the table cell's own header row.
                ExpansionSummary rowExpansionSummary = new ExpansionSummary(tableCell.Row, 1, 0, rowCount + 1);
                ExecutionContext.Instance.SheetSummaries[Worksheet.Name].AddRowExpansionSummary(rowExpansionSummary);
            }
        }

        private string GetValidTableName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                // With no requested name, the first free name among Table1, Table2 and so on is
                // used.
                name = GetUniqueTableName("Table");
            }
            else
            {
                name = ExcelReference.ReplaceIllegalNameCharacters(name);

                if (WorkbookContainsTableName(name))
                {
                    name = GetUniqueTableName(name);
                }
            }

            // A name that reads as a cell reference gets "_" appended.
            if (ExcelReference.IsReference(name))
            {
                name += "_";
            }

            LogBuilder.WriteMessage(LogLevel.All, "New name: " + name);
            return name;
        }

        private string GetUniqueTableName(string name)
        {
            for (int i = 1; i <= 1000000; i++)
            {
                // Numeric suffixes start at 1 and are checked in order, and the first name not
                // already taken is used.
                string test = name + i.ToString(CultureInfo.InvariantCulture);
                if (!WorkbookContainsTableName(test))
                {
                    name = test;
                    break;
                }
            }

            return name;
        }

        private bool WorkbookContainsTableName(string name)
        {
            // Table names and sheet-level names on every worksheet are checked, as well as
            // workbook-level names, all compared with IsEquivalentTo.
            return Worksheet.Workbook.Worksheets.Any(
                worksheet => worksheet.Tables.Any(t => t.Name.IsEquivalentTo(name)) || worksheet.Names.Any(n => n.Name.IsEquivalentTo(name)))
                   || Worksheet.Workbook.Names.Any(n => n.Name.IsEquivalentTo(name));
        }

        private string GetHeader(NLFunction tableCellFunction, int index)
        {
            string header;

            // Lookup headers take priority over the query's field names. An index beyond both
            // lists throws.
            if (tableCellFunction.LookupHeaders.Count > index)
            {
                header = tableCellFunction.LookupHeaders[index];
            }
            else if (tableCellFunction.QueryInfo.Fields.Count > index)
            {
                header = tableCellFunction.QueryInfo.Fields[index];
            }
            else
            {
                throw new InvalidOperationException("Cannot get header name");
            }

            if (!string.IsNullOrEmpty(header))
            {
                return header;
            }

            // An empty header falls back to the column caption plus the 1-based index; for
            // example, index 2 gives the caption followed by 3.
            return $"{StringResources.ColumnCaption}{index + 1}";
        }
    }
}
