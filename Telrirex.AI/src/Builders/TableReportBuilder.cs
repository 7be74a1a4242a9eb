using Telrirex.AI.Shared.Models;
using Telrirex.Excel;
using Telrirex.Excel.Shared;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Telrirex.AI.Builders
{
    /// <summary>
    /// Builder to generate table reports
    /// </summary>
    public class TableReportBuilder: BaseReportBuilder
    {
        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="tables">Tables to report on. The first one in the array is the main one, others will be linked.</param>
        /// <param name="joins">Joins to link the tables.</param>
        /// <param name="filters">Filters to apply.</param>
        /// <param name="sheetPerCompany">Whether to run sheet per company.</param>
        /// <param name="moveReportOptions">Whether to move report options.</param>
        /// <param name="limit">Limit number for results returned from model.</param>
        /// <param name="enterDesign">Delegate to enter Report Design.</param>
        /// <param name="runReport">Delegate to run report.</param>
        public TableReportBuilder(IEnumerable<TableSpec> tables, IEnumerable<JoinSpec> joins, IEnumerable<FilterSpec> filters,
            bool sheetPerCompany, bool moveReportOptions, int limit, EnterDesignModeDelegate enterDesign, ReportDelegate runReport)
            : base(tables, joins, filters, sheetPerCompany, moveReportOptions, limit, enterDesign, runReport)
        {

        }

        /// <summary>
        /// Method to write headers and fields to the sheet.
        /// </summary>
        /// <param name="sheet">Sheet to use</param>
        internal override void WriteHeadersAndFields(TelrirexWorksheet sheet)
        {

            //Write headers
            using (var _ = sheet.Cell(HeaderRowLabel, 1)) { _.AddTag("Hide"); }

            sheet.Cells[HeaderRowLabel, 4].Value = "Headers";
            var headers = Tables[0].Fields;
            // Columns 1 to 4 hold the row tag and label, so fields start at column 5; the main
            // formula's ranges assume this same start.
            var pos = 5;
            foreach (var header in headers)
            {
                sheet.Cells[HeaderRowLabel, pos].Value = header;
                pos++;
            }

            // Linked tables follow the main table in array order, which must match the order used
            // for the field row and the column count in WriteMainFormula.
            foreach (var table in Tables.Skip(1))
            {
                foreach (var field in table.Fields)
                {
                    sheet.Cells[HeaderRowLabel, pos].Value = field;
                    pos++;
                }
            }

            //Write fields
            using (var _ = sheet.Cell(DataRow, 1)) { _.AddTag("Hide"); }

            sheet.Cells[DataRow, 4].Value = "Fields";
            pos = 5;
            foreach (var field in headers)
            {
                sheet.Cells[DataRow, pos].Value = field;
                pos++;
            }
            foreach (var table in Tables.Skip(1))
            {
                foreach (var field in table.Fields)
                {
                    // Fields of linked tables are written as link formulas naming their table,
                    // while main table fields are written as plain names.
                    sheet.Cells[DataRow, pos].Formula = $"=NL(\"LinkField\",\"{table.TableName}\",\"{field}\")";
                    pos++;
                }
            }
        }

        /// <summary>
        /// Method to write the main formula.
        /// </summary>
        /// <param name="sheet">Sheet to use</param>
        internal override void WriteMainFormula(TelrirexWorksheet sheet)
        {
            var mainFieldCount = Tables[0].Fields.Count;
            var orderedFieldsCount = Tables.Skip(1).Sum(table => table.Fields.Count);
            var totalFields = mainFieldCount + orderedFieldsCount;
            var fieldsStartCol = 5;
            // With 3 main fields and 2 linked fields the ranges run from column 5 to column 9, the
            // same columns WriteHeadersAndFields fills.
            var fieldsStartEndCol = fieldsStartCol + totalFields - 1;
            var formula = new StringBuilder();
            var mainTable = Tables[0].TableName;

            formula.Append($"=NL(\"Table\",\"{mainTable}\",")
               .Append($"R{DataRow}C{fieldsStartCol}:R{DataRow}C{fieldsStartEndCol}")
               .Append($",\"Headers=\",R{HeaderRowLabel}C{fieldsStartCol}:R{HeaderRowLabel}C{fieldsStartEndCol}");
            if (TotalFilters > 0)
            {
                // The filters range spans columns 2 to 3 and one row per filter, starting at
                // FiltersStartRow.
                formula.Append($",\"Filters=\",R{FiltersStartRow}C2:R{FiltersStartRow + TotalFilters - 1}C3");
            }

            var currenttable = mainTable;
            for (var i=0;i<Joins.Count;i++)
            {
                // Each join's link cell is read from the links row starting at column 5, so join i
                // uses column 5 + i and Joins must stay in the order those cells were written.
                var x = 5 + i;
                var join = Joins[i];
                // A join whose left side is the current end of the chain is linked without a table
                // name; joins from the main table, or from any other table, name their left table.
                if (join.LeftTable == mainTable)
                {
                    formula.Append($",\"InclusiveLink={mainTable}\",R{LinksLabelRow}C{x}");
                    currenttable = join.RightTable;
                } else if (join.LeftTable == currenttable) {
                    formula.Append($",\"InclusiveLink=\",R{LinksLabelRow}C{x}");
                    currenttable = join.RightTable;
                } else {
                    formula.Append($",\"InclusiveLink={join.LeftTable}\",R{LinksLabelRow}C{x}");
                    currenttable = join.RightTable;
                }
            }
            // A limit of zero or less adds no limit argument.
            if (Limit > 0)
            {
                formula.Append($",\"Limit=\",{Limit}");
            }
            if (SheetPerCo)
            {
                // The company list goes in column D of the links row, clear of the rows the
                // table's results fill, and the main formula reads the company from there.
                sheet.Cells[LinksLabelRow, 4].Formula = $"=NL(\"Sheets\",\"Company\",\"Name\")";
                formula.Append($",\"Company=\",R{LinksLabelRow}C4");
            }

            // This closing argument also ends the formula, so it must come last.
            formula.Append($",\"IncludeDuplicates=\",\"True\")");
            sheet.Cells[DataRow + 1, 4].Formula = formula.ToString();
        }
    }
}
