using System;

namespace Telrirex.Excel
{
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Settings the Excel add-in (Telrirex) reads and changes on the application.
    /// </summary>
    internal partial class ExcelApplication
    {
        /// <summary>
        /// Lotus-style navigation keys, which break formula entry in reports.
        /// </summary>
        public bool TransitionNavigationKeys
        {
            get => Application.TransitionNavigKeys;
            set => Application.TransitionNavigKeys = value;
        }

        /// <summary>
        /// The country code of the language Excel's functions are written in (1 is English).
        /// </summary>
        public int FunctionLanguageCode => Convert.ToInt32(Application.get_International(Excel.XlApplicationInternational.xlCountryCode));

        public bool IsEnglish => FunctionLanguageCode == 1;

        public void ToggleExcelFormulaBarVisibility(bool visible) => Application.DisplayFormulaBar = visible;

        /// <summary>
        /// True when the active workbook is in the Excel 97-2003 format.
        /// </summary>
        public bool CheckCompatibilityMode() => Application.ActiveWorkbook?.FileFormat == Excel.XlFileFormat.xlWorkbookNormal;
    }
}
