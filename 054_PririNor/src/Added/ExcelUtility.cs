using System;
using System.Globalization;
using System.Linq;

namespace PririNor
{
    internal static class ExcelUtility
    {
        private const int MaxSheetNameLength = 31;
        private static readonly char[] InvalidSheetNameCharacters = { '[', ']', ':', '*', '?', '/', '\\' };

        /// <summary>
        /// A sheet name Excel accepts: characters it forbids are dropped, surrounding apostrophes
        /// are trimmed and the name is cut to 31 characters ("Sheet" when nothing is left). While
        /// isTaken says the name is in use, " (2)", " (3)"... is appended, cutting the base so the
        /// result still fits.
        /// </summary>
        public static string GetValidSheetName(string name, Func<string, bool> isTaken)
        {
            string baseName = new string((name ?? string.Empty).Where(c => Array.IndexOf(InvalidSheetNameCharacters, c) < 0 && !char.IsControl(c)).ToArray()).Trim().Trim('\'');
            if (baseName.Length == 0)
                baseName = "Sheet";
            if (baseName.Length > MaxSheetNameLength)
                baseName = baseName.Substring(0, MaxSheetNameLength);

            string candidate = baseName;
            for (int i = 2; isTaken != null && isTaken(candidate); i++)
            {
                string suffix = " (" + i.ToString(CultureInfo.InvariantCulture) + ")";
                candidate = baseName.Substring(0, Math.Min(baseName.Length, MaxSheetNameLength - suffix.Length)) + suffix;
            }

            return candidate;
        }
    }
}
