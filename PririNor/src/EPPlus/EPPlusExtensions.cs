namespace PririNor.EPPlus
{
    internal static class EPPlusExtensions
    {
        /// <summary>Gets the column letter representation for the given column number</summary>
        /// <param name="columnNumber">The column number.</param>

        public static string GetExcelColumn(this int columnNumber)
        {
            // Column numbers are bijective base 26 with no zero digit, so 1 is A and 26 is Z. For
            // example, 28 gives (27 % 26) = 1, which is B, then (28 - 1) / 26 = 1, which is A,
            // making "AB". Zero or a negative number returns an empty string.
            int dividend = columnNumber;

            string columnName = string.Empty;
            while (dividend > 0)
            {
                int lModulo = (dividend - 1) % 26;
                columnName = System.Convert.ToChar(65 + lModulo).ToString() + columnName;
                dividend = (dividend - lModulo) / 26;
            }

            return columnName;
        }

        /// <summary>
        /// Converts an <see cref="OfficeOpenXml.Style.ExcelColor"/> to
        /// a <see cref="System.Drawing.Color"/> value, with intelligent
        /// handling of failures.
        /// </summary>
        /// <param name="excelColor">The <see cref="OfficeOpenXml.Style.ExcelColor"/>.</param>
        /// <returns>The <see cref="System.Drawing.Color"/> object.</returns>
        public static System.Drawing.Color ToColor(this OfficeOpenXml.Style.ExcelColor excelColor)
        {
            if ((excelColor == null) || string.IsNullOrEmpty(excelColor.Rgb))
            {
                return System.Drawing.Color.Black;
            }

            try
            {
                // Rgb is parsed as ARGB hex, so FFFF0000 is opaque red. A null or non-hex value
                // throws and falls back to black.
                return System.Drawing.Color.FromArgb(int.Parse(excelColor.Rgb, System.Globalization.NumberStyles.HexNumber));
            }
            catch
            {
                return System.Drawing.Color.Black;
            }
        }
    }
}
