/*
 * Builds a formatted worksheet report: a bold title, one header column per field of the main table
 * and then of each joined table, a single NL formula that fetches the rows, and per-field cell
 * formulas with optional number and font formats. WriteHeadersAndFields fills FieldToColumn, and
 * ApplyFormatting reads it back to place joined-table formulas, so headers must be written before
 * formatting is applied. All report columns start at column 5, and the NL formula sits in column 4
 * of the data row, which each main-table cell refers back to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telrirex.AI.Shared.Models;
using Telrirex.Excel;
using Telrirex.Excel.Shared.Interfaces;
using GartaDex;

namespace Telrirex.AI.Builders
{
    public class FormattedReportBuilder : BaseReportBuilder
    {
        /// <summary>
        /// Keyed by "Table.Field" and holding lowercased style names; ToDictionary throws if two
        /// specs name the same field.
        /// </summary>
        private readonly Dictionary<string, string> myFontFormat;
        private readonly Dictionary<string, string> myNumFormat;
        /// <summary>
        /// The report reserves a single title row.
        /// </summary>
        protected override int TitleRowCount
        {
            get { return 1; }
        }

        private readonly string myTitle;

        public FormattedReportBuilder(IEnumerable<TableSpec> tables,
                                      IEnumerable<JoinSpec> joins,
                                      IEnumerable<FilterSpec> filters,
                                      IEnumerable<ColumnFormatSpec> fontFormats,
                                      IEnumerable<ColumnFormatSpec> numberFormats,
                                      string reportTitle,
                                      bool sheetPerCompany,
                                      bool moveReportOptions,
                                      int limit,
                                      EnterDesignModeDelegate enterDesign,
                                      ReportDelegate runReport)
            : base(tables, joins, filters, sheetPerCompany, moveReportOptions, limit, enterDesign, runReport)
        {
            // Lowercasing here lets ApplyFontStyle match style names regardless of how callers
            // cased them.
            myFontFormat = fontFormats.ToDictionary(f => f.Field, f => f.Format.ToLower());
            myNumFormat = numberFormats.ToDictionary(n => n.Field, n => n.Format);
            myTitle = reportTitle;
        }

        internal override void WriteHeadersAndFields(TelrirexWorksheet sheet)
        {
            // Title
            sheet.Cells[TitleRowLabel, 5].Value = myTitle;
            sheet.Cells[TitleRowLabel, 5].Bold = true;
            sheet.Cells[TitleRowLabel, 5].SetFontSize(14);
            // Rebuilt on every call so columns from an earlier layout are not left behind.
            FieldToColumn = new Dictionary<string, int>();

            List<string> headerFields = Tables[0].Fields;
            for (int i = 0; i < headerFields.Count; i++)
            {
                string fld = headerFields[i];
                // Main-table fields take columns 5 onward; with three fields they occupy columns
                // 5, 6 and 7.
                int col = 5 + i;
                var cell = sheet.Cells[HeaderRowLabel, col];
                // The row-1 cell is disposed right after tagging; the tag is added to row 1
                // whatever HeaderRowLabel is.
                using (var headerCell = sheet.Cell(1, col))
                {
                    headerCell.AddTag("Fit");
                }
                cell.Value = fld;
                cell.Bold = true;
                string key = Tables[0].TableName + "." + fld;
                FieldToColumn[key] = col;
            }

            // Joined-table fields continue straight after the main table, so in the three-field
            // example the first joined field lands in column 8.
            int joinStartCol = 5 + headerFields.Count;
            foreach (TableSpec t in Tables.Skip(1))
            {
                foreach (string fld in t.Fields)
                {
                    var cell = sheet.Cells[HeaderRowLabel, joinStartCol];
                    using (var headerCell = sheet.Cell(1, joinStartCol))
                    {
                        headerCell.AddTag("Fit");
                    }
                    cell.Value = fld;
                    cell.Bold = true;

                    var key = t.TableName + "." + fld;
                    FieldToColumn[key] = joinStartCol;

                    joinStartCol++;
                }
            }
        }

        internal override void WriteMainFormula(TelrirexWorksheet sheet)
        {
            // Last filter row, inclusive: with FiltersStartRow 4 and three filters this is 6.
            int filtersEndRow = FiltersStartRow + TotalFilters - 1;

            var nlArgs = new StringBuilder();
            nlArgs.Append("=NL(\"Rows\",\"" + Tables[0].TableName + "\"");

            if (TotalFilters > 0 || Joins.Count > 0)
            {
                nlArgs.Append(",");
            }

            if (TotalFilters > 0)
            {
                // Filters are passed as an R1C1 range over columns 2 to 3 of the filter rows.
                nlArgs.Append($",\"Filters=\",R{FiltersStartRow}C2:R{filtersEndRow}C3");
            }

            if (Joins.Count > 0)
            {
                for (int i = 0; i < Joins.Count; i++)
                {
                    // Link references start at column 5 and take one column per join.
                    int col = 5 + i;
                    nlArgs.Append($",\"LINK=\",R{LinksLabelRow}C{col}");
                }
            }

            if (SheetPerCo)
            {
                // With one sheet per company, the title cell holds a sheet-name formula and its
                // value is passed as the Company argument below.
                sheet.Cells[TitleRowLabel, 5].Formula = "=NL(\"Sheets\",\"Company\",\"Name\")";
                nlArgs.Append($",\"Company=\",R{TitleRowLabel}C5");
            }

            if (Limit > 0)
            {
                // A limit of zero or less adds no Limit argument.
                nlArgs.Append($",\"Limit=\",\"{Limit}\"");
            }

            nlArgs.Append(")");
            // The row formula goes in column 4, left of the field columns that read from it.
            sheet.Cells[DataRow, 4].Formula = nlArgs.ToString();
        }

        internal override void ApplyFormatting(TelrirexWorksheet sheet)
        {
            // Apply number and font formatting for main table
            for (int col = 0; col < Tables[0].Fields.Count; col++)
            {
                string field = Tables[0].Fields[col];
                string key = Tables[0].TableName + "." + field;
                var cell = sheet.Cells[DataRow, 5 + col];
                // The relative reference always resolves to column 4: for col 2 the cell is column
                // 7 and RC[-3] points three columns left.
                cell.Formula = $"=NF(RC[-{col + 1}],\"{field}\")";

                if (myNumFormat.TryGetValue(key, out var fmt))
                {
                    cell.NumberFormat = fmt;
                }

                if (myFontFormat.TryGetValue(key, out var fontStyle))
                {
                    ApplyFontStyle(cell, fontStyle);
                }
            }

            // Apply formatting for join tables
            for (int t = 1; t < Tables.Skip(1).Count() + 1; t++)
            {
                TableSpec tableSpec = Tables.Skip(1).ElementAt(t - 1);
                // Pairs the t-th joined table with the t-th join, so Joins must list at least as
                // many entries as there are joined tables, in the same order.
                JoinSpec joinSpec = Joins[t - 1];

                foreach (var fld in tableSpec.Fields)
                {
                    string fieldKey = tableSpec.TableName + "." + fld;
                    // Throws if WriteHeadersAndFields has not yet recorded this field's column.
                    int fieldCol = FieldToColumn[fieldKey];

                    string matchedFieldKey = Tables[0].TableName == joinSpec.LeftTable
                        ? Tables[0].TableName + "." + joinSpec.LeftField
                        : joinSpec.LeftTable + "." + joinSpec.LeftField;

                    // The join's left field must itself be a displayed column, or this lookup
                    // throws.
                    int colIndex = FieldToColumn[matchedFieldKey];

                    // Converts the key column to an A1 address; column 5 with DataRow 8 gives
                    // "E8".
                    string skey = $"{ExcelReference.GetColumnLetter(colIndex)}{DataRow}";

                    var cell = sheet.Cells[DataRow, fieldCol];
                    // Passes the joined table, the field to show, the join's right field and the
                    // address of the left key cell to NL.
                    cell.Formula = "=NL(\"\",\"" + tableSpec.TableName + "\",\"" + fld + "\",\"" + joinSpec.RightField + "\"," + skey + ")";

                    if (myNumFormat.TryGetValue(fieldKey, out var format))
                    {
                        cell.NumberFormat = format;
                    }

                    if (myFontFormat.TryGetValue(fieldKey, out var style))
                    {
                        ApplyFontStyle(cell, style);
                    }
                }
            }

        }

        /// <summary>
        /// Clears both flags first so a cell ends with exactly the requested style; a null or
        /// unrecognised style leaves it neither bold nor italic.
        /// </summary>
        private void ApplyFontStyle(ITelrirexRange cell, string style)
        {
            // Reset
            cell.Bold = false;
            cell.Italic = false;

            switch (style?.ToLowerInvariant())
            {
                case "bold":
                    cell.Bold = true;
                    cell.Italic = false;
                    break;
                case "italic":
                    cell.Italic = true;
                    cell.Bold = false;
                    break;
                case "bolditalic":
                    cell.Bold = true;
                    cell.Italic = true;
                    break;
            }
        }

    }

}
