using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace GartaDex
{
    /// <summary>
    /// Excel helpers that need no Excel instance: sheet names, values written back as formulas, the
    /// add-in's disabled flag.
    /// </summary>
    public static class ExcelUtility
    {
        /// <summary>
        /// The longest sheet name Excel accepts.
        /// </summary>
        public const int MaxSheetNameLength = 31;

        /// <summary>
        /// The file of the add-in (RibbonInfo.XllName), as Excel records it when it disables the add-in.
        /// </summary>
        private const string JetAddInFileName = "BelroTia.xll";

        private static readonly char[] InvalidSheetNameCharacters = { ':', '\\', '/', '?', '*', '[', ']' };

        /// <summary>
        /// Makes a name Excel accepts for a sheet: no : \ / ? * [ ], no apostrophe at either end, at
        /// most 31 characters, not "History". When <paramref name="isTaken"/> says the name is in use,
        /// "name (2)", "name (3)" … is tried, shortened to fit, until one is free.
        /// </summary>
        public static string GetValidSheetName(string name, Func<string, bool> isTaken)
        {
            var builder = new StringBuilder(name ?? string.Empty);
            foreach (char invalid in InvalidSheetNameCharacters)
            {
                builder.Replace(invalid, '_');
            }
            string baseName = builder.ToString().Trim().Trim('\'');
            if (baseName.Length == 0)
            {
                baseName = "Sheet";
            }
            if (baseName.Length > MaxSheetNameLength)
            {
                baseName = baseName.Substring(0, MaxSheetNameLength).TrimEnd(' ', '\'');
            }

            string candidate = baseName;
            for (int number = 2; candidate.IsEquivalentTo("History") || (isTaken != null && isTaken(candidate)); number++)
            {
                string suffix = string.Format(CultureInfo.InvariantCulture, " ({0})", number);
                candidate = baseName.Substring(0, Math.Min(baseName.Length, MaxSheetNameLength - suffix.Length)).TrimEnd(' ', '\'') + suffix;
            }
            return candidate;
        }

        /// <summary>
        /// The formula that gives back the value as it is: text as a quoted string formula (so codes
        /// like "01100" stay text), numbers in invariant form, TRUE/FALSE, dates as serial numbers,
        /// null as an empty cell.
        /// </summary>
        public static string ConvertToFormula(this object value)
        {
            switch (value)
            {
                case null:
                case DBNull _:
                    return string.Empty;
                case string text:
                    return "=\"" + text.Replace("\"", "\"\"") + "\"";
                case bool flag:
                    return flag ? "TRUE" : "FALSE";
                case DateTime date:
                    return date.ToOADate().ToString("R", CultureInfo.InvariantCulture);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return ConvertToFormula(value.ToString());
            }
        }

        /// <summary>
        /// True when the text is an absolute http or https address.
        /// </summary>
        public static bool IsValidURL(string text)
        {
            return Uri.TryCreate(text, UriKind.Absolute, out Uri uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Removes the entries Excel of the given version keeps for the add-in under Resiliency\DisabledItems,
        /// so that Excel loads it again.
        /// </summary>
        public static void RemoveDisabledJetAddIn(int officeMajorVersion)
        {
            string keyPath = string.Format(CultureInfo.InvariantCulture,
                @"Software\Microsoft\Office\{0}.0\Excel\Resiliency\DisabledItems", officeMajorVersion);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath, true))
            {
                if (key == null)
                {
                    return;
                }
                foreach (string valueName in key.GetValueNames().Where(valueName => key.GetValue(valueName) is byte[] data
                    && Encoding.Unicode.GetString(data).IndexOf(JetAddInFileName, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    key.DeleteValue(valueName, false);
                }
            }
        }
    }
}
