using System.Collections.Generic;
using System.Linq;
using OfficeOpenXml;
using OfficeOpenXml.FormulaParsing;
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
    /// The parsing-context and range members the engine's functions use, on EPPlus 4.5.
    /// </summary>
    internal static class EPPlusFormulaCompat
    {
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
    }
}
