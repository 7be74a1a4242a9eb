using System;
using System.Collections.Generic;
using Telrirex.Excel.Shared.Enums;
using GartaDex;

namespace Telrirex.Excel.Shared.Interfaces
{
    /// <summary>
    /// Represents a Excel Document.  If used in Excel context, this object represents 
    /// a <see cref="Microsoft.Office.Interop.Excel.Workbook"/>
    /// </summary>
    internal interface IJetWorkbook : IDisposable
    {
        /// <summary>
        /// Gets the IJetWorksheetCollection for that contains all worksheets in Workbook
        /// </summary>
        IJetWorksheetCollection Worksheets { get; }

        /// <summary>
        /// Gets the IJetWorksheetCollection that contains only report worksheets in Workbook.
        /// </summary>
        IJetWorksheetCollection ReportSheets { get; }

        /// <summary>
        /// Gets the IJetWorksheet for the specified formulaSheetType.
        /// ReedOnly: Gets all formula sheets from the design
        /// Design: Gets all design formula sheets.  If none exist, looks for
        /// read only sheets
        /// </summary>
        /// <param name="sheet">The Sheet to get the formula sheet of</param>
        /// <param name="sheetType">The type of formula sheet to retrieve</param>
        /// <returns>The IJetWorksheet for the formula sheet</returns>
        IJetWorksheet GetFormulaSheet(IJetWorksheet sheet, FormulaSheetType sheetType);

        /// <summary>
        /// Gets the report options sheet
        /// </summary>
        IJetWorksheet GetReportOptionsSheet();

        /// <summary>
        /// Gets the collection of Application Named Ranges
        /// </summary>
        IJetNamedRangeCollection Names { get; }

        /// <summary>
        /// Gets the name of the <see cref="IJetWorkbook"/>.
        /// If it is in Excel context, then it is the name of the XLS document
        /// and not the file path
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets all of the slicer names for the pivot table adhering to the filter criteria provided.
        /// </summary>
        /// <param name="pivotTableName">The pivot table name.  Leave blank to return all slicers in document.</param>
        IEnumerable<string> GetSlicerNames(string pivotTableName = null);

        /// <summary>
        /// Gets if the values tag was removed during JetExcel rendering.
        /// </summary>
        bool WasValuesTagRemoved();
    }
}
