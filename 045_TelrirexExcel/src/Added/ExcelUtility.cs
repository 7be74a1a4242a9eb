using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Telrirex.Excel
{
    internal static class ExcelUtility
    {
        private const int MaxSheetNameLength = 31;

        /// <summary>
        /// The value as it is written into a cell's formula. Text that Excel would read as a
        /// formula, number or logical keeps its text with a leading apostrophe; null and DBNull
        /// clear the cell.
        /// </summary>
        public static object ConvertToFormula(this object value)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }

            if (value is string text)
            {
                bool readAsOther = text.Length > 0 && ("=+-@'".IndexOf(text[0]) >= 0
                    || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _)
                    || bool.TryParse(text, out _));
                return readAsOther ? "'" + text : text;
            }

            return value;
        }

        /// <summary>
        /// A sheet name Excel accepts: the characters \ / * ? : [ ] become _, the name is cut to 31
        /// characters, and while exists says it is taken, " (2)", " (3)" ... is added.
        /// </summary>
        public static string GetValidSheetName(string name, Func<string, bool> exists)
        {
            string baseName = Regex.Replace(name ?? string.Empty, @"[\\/\*\?:\[\]]", "_").Trim('\'');
            if (baseName.Length == 0)
            {
                baseName = "_";
            }

            string result = baseName.Length > MaxSheetNameLength ? baseName.Substring(0, MaxSheetNameLength) : baseName;
            for (int i = 2; exists != null && exists(result); i++)
            {
                string suffix = " (" + i + ")";
                result = (baseName.Length + suffix.Length > MaxSheetNameLength ? baseName.Substring(0, MaxSheetNameLength - suffix.Length) : baseName) + suffix;
            }

            return result;
        }
    }
}
