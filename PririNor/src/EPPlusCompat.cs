using System;
using System.Collections.Generic;
using System.Linq;
using GartaDex;
using GartaDex.Resources;
using OfficeOpenXml;
using OfficeOpenXml.ConditionalFormatting.Contracts;
using OfficeOpenXml.FormulaParsing;
using PririNor.EPPlus;
using PririNor.Models;
using static OfficeOpenXml.FormulaParsing.ExcelDataProvider;

namespace PririNor
{
    /// <summary>
    /// The cell being calculated, as the engine's functions read it from the parsing context.
    /// Address is empty when the formula is not calculated in a cell.
    /// </summary>
    internal sealed class FormulaCellAddress
    {
        public FormulaCellAddress(string worksheetName, int row, int column)
        {
            WorksheetName = worksheetName;
            Row = row;
            Column = column;
            Address = row > 0 && column > 0 ? ExcelCellBase.GetFullAddress(worksheetName, ExcelCellBase.GetAddress(row, column)) : string.Empty;
        }

        public string WorksheetName { get; }
        public int Row { get; }
        public int Column { get; }
        public string Address { get; }
    }

    /// <summary>
    /// A parsed address; a missing sheet name means the sheet of the cell being calculated.
    /// </summary>
    internal sealed class FormulaRangeAddress
    {
        public FormulaRangeAddress(ParsingContext context, string address)
        {
            var excelAddress = new ExcelAddress(address);
            WorksheetName = EPPlus.EPPlusUtility.GetWorkSheetName(excelAddress);
            if (string.IsNullOrEmpty(WorksheetName))
                WorksheetName = context.Scopes.Current?.Address?.Worksheet;
            FromRow = excelAddress.Start.Row;
            FromCol = excelAddress.Start.Column;
            ToRow = excelAddress.End.Row;
            ToCol = excelAddress.End.Column;
        }

        public string WorksheetName { get; }
        public int FromRow { get; }
        public int FromCol { get; }
        public int ToRow { get; }
        public int ToCol { get; }
    }

    /// <summary>
    /// The direction cells move when cells are inserted into a range.
    /// </summary>
    internal enum eShiftTypeInsert
    {
        Right,
        Down
    }

    /// <summary>
    /// The parsing-context, range, worksheet and workbook members the engine uses, on EPPlus 4.5.
    /// </summary>
    internal static class EPPlusCompat
    {
        private const string ErrorCommentAuthor = "Report Engine";
        extension(ParsingContext context)
        {
            public FormulaCellAddress CurrentCell
            {
                get
                {
                    var address = context.Scopes.Current?.Address;
                    return address == null
                        ? new FormulaCellAddress(null, 0, 0)
                        : new FormulaCellAddress(address.Worksheet, address.FromRow, address.FromCol);
                }
            }

            public ExcelWorksheet CurrentWorksheet
            {
                get
                {
                    string name = context.Scopes.Current?.Address?.Worksheet;
                    return string.IsNullOrEmpty(name) ? null : context.ExcelDataProvider.GetRange(name, 1, 1, 1, 1).Worksheet;
                }
            }
        }

        extension(ExcelAddressBase address)
        {
            public int FromRow => address.Start.Row;
            public int FromCol => address.Start.Column;
            public int ToRow => address.End.Row;
            public int ToCol => address.End.Column;
        }

        /// <summary>
        /// Every cell value of the range, row by row.
        /// </summary>
        public static IEnumerable<object> AllValues(this IRangeInfo range)
        {
            for (int row = 0; row < range.Address.Rows; row++)
            {
                for (int column = 0; column < range.Address.Columns; column++)
                    yield return range.GetOffset(row, column);
            }
        }

        extension(ExcelCellAddress address)
        {
            /// <summary>True when the row of the address is written with '$' (A$1).</summary>
            public bool IsRowFixed => System.Text.RegularExpressions.Regex.IsMatch(address.Address ?? string.Empty, @"^\$?[A-Za-z]+\$\d");

            /// <summary>True when the column of the address is written with '$' ($A1).</summary>
            public bool IsColumnFixed => (address.Address ?? string.Empty).StartsWith("$");
        }

        /// <summary>
        /// The address lies within the sheet limits (rows 1 to 1048576, columns 1 to 16384).
        /// </summary>
        public static bool IsValidRowCol(this ExcelAddressBase address)
        {
            return address.Start.Row >= 1 && address.Start.Column >= 1 && address.End.Row <= ExcelPackage.MaxRows && address.End.Column <= ExcelPackage.MaxColumns
                && address.Start.Row <= address.End.Row && address.Start.Column <= address.End.Column;
        }

        /// <summary>
        /// Writes a value into the range; DBNull is written as an empty cell.
        /// </summary>
        public static void SetRangeValue(this ExcelRangeBase range, object value)
        {
            range.Value = value is DBNull ? null : value;
        }

        /// <summary>
        /// Puts the error message on the cell as a comment, leaving its formula and value alone.
        /// </summary>
        public static void WriteError(this ExcelRangeBase range, string message)
        {
            ExcelRangeBase cell = range.Worksheet.Cells[range.Start.Row, range.Start.Column];
            if (cell.Comment != null)
                range.Worksheet.Comments.Remove(cell.Comment);
            range.Worksheet.Comments.Add((ExcelRange)cell, message ?? string.Empty, ErrorCommentAuthor);
        }

        /// <summary>
        /// The conditional formatting rules of the worksheet whose targets intersect the range.
        /// </summary>
        public static List<IExcelConditionalFormattingRule> GetConditionalFormattings(this ExcelRangeBase range)
        {
            return range.Worksheet.ConditionalFormatting
                .Where(rule => rule.Address.Address.Split(',', ' ').Where(a => a.Length > 0).Select(a => new ExcelAddress(a))
                    .Any(a => a.Start.Row <= range.End.Row && a.End.Row >= range.Start.Row && a.Start.Column <= range.End.Column && a.End.Column >= range.Start.Column))
                .ToList();
        }

        /// <summary>
        /// Inserts empty cells the size of the range: the cells from the range to the end of the
        /// used area, within the range's columns (Down) or rows (Right), move by its size.
        /// </summary>
        public static void Insert(this ExcelRangeBase range, eShiftTypeInsert shift)
        {
            ExcelWorksheet worksheet = range.Worksheet;
            if (worksheet.Dimension != null)
            {
                bool down = shift == eShiftTypeInsert.Down;
                int endRow = down ? worksheet.Dimension.End.Row : range.End.Row;
                int endColumn = down ? range.End.Column : worksheet.Dimension.End.Column;
                if (endRow >= range.Start.Row && endColumn >= range.Start.Column)
                {
                    ExcelRange moving = worksheet.Cells[range.Start.Row, range.Start.Column, endRow, endColumn];
                    moving.Copy(worksheet.Cells[range.Start.Row + (down ? range.Rows : 0), range.Start.Column + (down ? 0 : range.Columns)]);
                }
            }

            worksheet.Cells[range.Start.Row, range.Start.Column, range.End.Row, range.End.Column].Clear();
        }

        /// <summary>
        /// Turns off the worksheet's AutoFilter.
        /// </summary>
        public static void RemoveAutoFilters(this ExcelWorksheet worksheet)
        {
            if (worksheet.AutoFilterAddress != null)
                worksheet.Cells[worksheet.AutoFilterAddress.Address].AutoFilter = false;
        }

        /// <summary>
        /// True when A1 of any worksheet carries the tag.
        /// </summary>
        public static bool ContainsTag(this ExcelWorkbook workbook, string tag)
        {
            return workbook.Worksheets.Any(worksheet => JetTags.ValueContainsTag(worksheet.Cells[1, 1].Value.ExtractString(), tag));
        }

        /// <summary>
        /// Writes the changed report option values into their value cells. Text starting with "="
        /// is written as a formula, converted to invariant form.
        /// </summary>
        public static void UpdateReportOptions(this ExcelWorkbook workbook, IEnumerable<ReportOptionModel> reportOptions, Func<string, string> convertToInvariant)
        {
            foreach (ReportOptionModel option in reportOptions.Where(o => o.HasChanged && o.ValueCell != null))
            {
                ExcelRange cell = workbook.Worksheets[option.ValueCell.SheetName]?.Cells[option.ValueCell.Row, option.ValueCell.Column];
                if (cell == null)
                    continue;

                if (option.CurrentValue is string text && text.StartsWith("="))
                    cell.SetFormulaUtility(convertToInvariant(text), false);
                else
                    cell.Value = option.CurrentValue;
            }
        }
    }
}
