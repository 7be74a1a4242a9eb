namespace Telrirex.Excel.Shared.Enums
{
    /// <summary>
    /// Representes the type of sheets that a given worksheet is.
    /// </summary>
    internal enum JetWorkbookFileFormats
    {
        /// <summary>
        /// Output formats for saving a workbook.
        /// </summary>
        ExcelWorkbook,
        Html,
        Pdf,
        HtmlBySheet,
        Csv,
        /// <summary>
        /// The FirstSheet variants export only the first sheet.
        /// </summary>
        CsvFirstSheet,
        Txt,
        TxtFirstSheet
    }
}
