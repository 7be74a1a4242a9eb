namespace Telrirex.Excel.Shared.Enums
{
    /// <summary>
    /// The type of the formula sheet.
    /// Report sheets can have Formula sheets [_jfs].
    /// Designs can have Design sheets [_jds] and DesignLocal sheets.
    /// </summary>
    internal enum FormulaSheetType
    {
        /// <summary>
        /// Report sheets use the formula-sheet kind.
        /// </summary>
        Report,
        Design,
        DesignLocal,
        // Asked by the Excel add-in (Telrirex) report run.
        ReportLocal
    }
}
