/*
 * Parses, builds and rewrites A1-style cell references such as 'Sheet 1'!$A$1:B2, splitting them
 * into a sheet name, a Location and one AddressMode for each end of a range. Successful parses are
 * cached per thread, so repeated lookups of the same text skip the regex. Column letters and
 * 1-based column numbers convert both ways. Toggle cycles the $ markers of a reference. The
 * remaining helpers turn arbitrary text into a name made of letters, digits, underscores, dots and
 * backslashes, and map NumberFormats values to format strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;

namespace GartaDex
{
    internal static class ExcelReference
    {
        /// <summary>
        /// Accepts an optional sheet prefix whose quotes are optional, then 1–3 column letters and
        /// a row, each optionally prefixed by $, and an optional ":" second cell of the same shape.
        /// </summary>
        private const string ReferencePattern = @"^('?(?<sheetName>.*?)'?!)?(?<columnAbsolute>[$]?)(?<column>[A-Za-z]{1,3})(?<rowAbsolute>[$]?)(?<row>[\d]+)(:('?(?<sheetName2>.*?)'?!)?(?<columnAbsolute2>[$]?)(?<column2>[A-Za-z]{1,3})(?<rowAbsolute2>[$]?)(?<row2>[\d]+))?$";
        public const string TextNumberFormat = "@";
        public const string GeneralNumberFormat = "General";
        private const string AccountNumberFormat = "_(* #,##0.00_);_(* (#,##0.00);_(* \" - \"??_);_(@_)";
        private const string NumberNumberFormat = "0.00";
        private const string PercentNumberFormat = "0.00%";

        /// <summary>
        /// Each thread gets its own cache, so no locking is needed; the field starts null on every
        /// thread, which is why the property below creates it on first use.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<string, Tuple<string, Location, AddressMode, AddressMode>> myParsedReferences;

        /// <summary>
        /// Keys compare case-insensitively under the current culture, so "a1" and "A1" share one
        /// entry.
        /// </summary>
        private static Dictionary<string, Tuple<string, Location, AddressMode, AddressMode>> ParsedReferences => myParsedReferences ??= new Dictionary<string, Tuple<string, Location, AddressMode, AddressMode>>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Checks only the pattern; unlike ParseString it does not reject columns beyond 16384 and
        /// does not use the cache.
        /// </summary>
        public static bool IsReference(string reference)
        {
            return Regex.Match(reference, ReferencePattern).Success;
        }

        public static bool ParseString(string reference, out string sheetName, out Location location, out AddressMode addressMode)
        {
            AddressMode addressMode2;
            return ParseString(reference, out sheetName, out location, out addressMode, out addressMode2);
        }

        public static bool ParseString(string reference, out string sheetName, out Location location, out AddressMode addressMode1, out AddressMode addressMode2)
        {
            
            // A cache hit returns the stored results without re-checking anything; only successful
            // parses are ever stored.
            if (ParsedReferences.TryGetValue(reference, out var references))
            {
                sheetName = references.Item1;
                location = references.Item2;
                addressMode1 = references.Item3;
                addressMode2 = references.Item4;
                return true;
            }

            // These defaults are what the out parameters hold when the method returns false.
            sheetName = string.Empty;
            location = new Location();
            addressMode1 = addressMode2 = AddressMode.Absolute;
            // 16384 is the value GetColumnIndex gives for "XFD", so "XFE" (16385) is rejected.
            const int maxColumnIndex = 16384; 
            
            var match = Regex.Match(reference, ReferencePattern);
            if (match.Success)
            {
                var rowAbsolute = !string.IsNullOrEmpty(match.Groups["rowAbsolute"].Value);
                var columnAbsolute = !string.IsNullOrEmpty(match.Groups["columnAbsolute"].Value);
                // Both modes start from the first cell's markers; for a single cell the second
                // mode simply mirrors the first.
                addressMode1 = addressMode2 = GetAddressMode(rowAbsolute, columnAbsolute);

                var rowString = match.Groups["row"].Value;
                var columnString = match.Groups["column"].Value;
                // A quoted sheet name escapes an apostrophe by doubling it, so "''" is turned back
                // into one "'".
                sheetName = match.Groups["sheetName"].Value.Replace("''", "'");
                // The regex allows any number of digits, so a row too large for an int makes
                // int.Parse throw instead of returning false.
                var row = int.Parse(rowString);
                var column = GetColumnIndex(columnString);

                //This is not a valid Excel reference range
                if (column > maxColumnIndex)
                    return false;

                // An empty row2 group means no ":" part, so a single-cell Location is built;
                // otherwise the second cell gets its own address mode and column check.
                if (string.IsNullOrEmpty(match.Groups["row2"].Value))
                {
                    location = new Location(0, column, row);
                }
                else
                {
                    rowString = match.Groups["row2"].Value;
                    columnString = match.Groups["column2"].Value;
                    var rowAbsolute2 = !string.IsNullOrEmpty(match.Groups["rowAbsolute2"].Value);
                    var columnAbsolute2 = !string.IsNullOrEmpty(match.Groups["columnAbsolute2"].Value);
                    addressMode2 = GetAddressMode(rowAbsolute2, columnAbsolute2);

                    var row2 = int.Parse(rowString);
                    var column2 = GetColumnIndex(columnString);

                    //This is not a valid Excel reference range
                    if (column2 > maxColumnIndex)
                        return false;

                    location = new Location(0, column, row, column2, row2);
                }

                // Failed parses are not added, so invalid text is matched again by the regex on
                // every call.
                ParsedReferences.Add(reference, new Tuple<string, Location, AddressMode, AddressMode>(sheetName, location, addressMode1,addressMode2));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Extracts only the sheet name; it neither uses the cache nor applies the column limit.
        /// </summary>
        public static bool ParseString(string reference, out string sheetName)
        {
            var match = Regex.Match(reference, ReferencePattern);
            if (match.Success)
            {
                sheetName = match.Groups["sheetName"].Value.Replace("''", "'");
                return true;
            }
            sheetName = string.Empty;
            return false;
        }

        /// <summary>
        /// Cycles the $ markers in the order $A$1 → A$1 → $A1 → A1 → $A$1, applied separately to
        /// each end of a range.
        /// </summary>
        public static string Toggle(string reference)
        {
            if (reference == null) throw new ArgumentNullException(nameof(reference));
            // This pattern allows any number of column letters, and keeps everything up to the
            // last "!" verbatim as textBefore, so sheet names are not unescaped here.
            var match = Regex.Match(reference, "^(?<textBefore>.*!)?(?<columnAbsolute>[$]?)(?<column>[A-Za-z]+)(?<rowAbsolute>[$]?)(?<row>[\\d]+)(:(?<columnAbsolute2>[$]?)(?<column2>[A-Za-z]+)(?<rowAbsolute2>[$]?)(?<row2>[\\d]+))?$");
            if (match.Success)
            {
                var columnAbsolute = !string.IsNullOrEmpty(match.Groups["columnAbsolute"].Value);
                var rowAbsolute = !string.IsNullOrEmpty(match.Groups["rowAbsolute"].Value);
                ToggleAddressingMode(ref columnAbsolute, ref rowAbsolute);
                var column = match.Groups["column"].Value;
                var row = match.Groups["row"].Value;

                // textBefore is empty when there is no sheet prefix, and includes the "!" when
                // there is one.
                var newReference = new StringBuilder(CreateReferenceString(columnAbsolute, column, rowAbsolute, row, match.Groups["textBefore"].Value));

                // The second cell is toggled from its own markers, so "$A$1:B2" becomes
                // "A$1:$B$2".
                if (!string.IsNullOrEmpty(match.Groups["column2"].Value))
                {
                    columnAbsolute = !string.IsNullOrEmpty(match.Groups["columnAbsolute2"].Value);
                    rowAbsolute = !string.IsNullOrEmpty(match.Groups["rowAbsolute2"].Value);
                    ToggleAddressingMode(ref columnAbsolute, ref rowAbsolute);
                    column = match.Groups["column2"].Value;
                    row = match.Groups["row2"].Value;
                    newReference.Append(CreateReferenceString(columnAbsolute, column, rowAbsolute, row, @":"));
                }
                return newReference.ToString();
            }
            // Text that does not look like a reference is returned unchanged rather than rejected.
            return reference;
        }

        /// <summary>
        /// Any non-empty sheet name is quoted and its apostrophes doubled, e.g. sheet "O'Neil", row
        /// 3, column 2, both absolute gives 'O''Neil'!$B$3.
        /// </summary>
        public static string GetString(string sheetName, int row, int column, bool rowAbsolute, bool columnAbsolute)
        {
            var reference = new StringBuilder();
            if (!string.IsNullOrEmpty(sheetName))
            {
                reference.Append(sheetName.Replace("'", "''"));
                reference.Insert(0, '\'');
                reference.Append('\'');
                reference.Append('!');
            }
            if (columnAbsolute)
                reference.Append('$');
            reference.Append(GetColumnLetter(column));
            if (rowAbsolute)
                reference.Append('$');
            reference.Append(row.ToString());
            return reference.ToString();
        }

        /// <summary>
        /// Treats the letters as base 26 with digits A=1…Z=26, reading from the rightmost letter.
        /// "AB" reversed is "BA": 2·1 + 1·26 = 28. An empty string gives 0.
        /// </summary>
        public static int GetColumnIndex(string column)
        {
            char[] characters = new List<char>(column.ToUpper().Reverse()).ToArray();
            var columnIndex = 0;
            for (var index = 0; index <= column.Length - 1; ++index)
            {
                int placeValue = (int)Math.Pow(26.0, index);
                // Subtracting 64 maps the uppercase 'A' (65) to 1.
                int letterValue = characters[index] - 64;
                columnIndex = columnIndex+(placeValue * letterValue);
            }
            return columnIndex;
        }

        /// <summary>
        /// Inverse of GetColumnIndex for values of 1 or more; zero or negative input yields an
        /// empty string.
        /// </summary>
        public static string GetColumnLetter(int column)
        {
            var reference = new StringBuilder();
            while (column > 0)
            {
                // Decrementing first makes the scheme have no zero digit: 26 → 25 → 'Z' then 0,
                // giving "Z", not "A@". For 28: 27 % 26 = 1 → 'B', 27 / 26 = 1 → 0 → 'A', giving
                // "AB".
                --column;
                var letterOffset = column % 26;
                var ch = (char)(65 + letterOffset);
                reference.Insert(0, ch);
                column /= 26;
            }
            return reference.ToString();
        }

        public static string ReplaceIllegalNameCharacters(string name)
        {
            var dbName = new StringBuilder(name);
            
            // Each character outside letters, digits, "_", "." and "\" becomes a space, so the
            // length never changes and indices from the original string stay valid.
            for (var match = Regex.Match(dbName.ToString(), @"([^a-zA-Z0-9_.\\])"); match.Success; match = match.NextMatch())
            {
                dbName.Replace(match.Value, " ", match.Index, 1);
            }
            // Trimming here drops leading and trailing illegal characters, since they have just
            // become spaces.
            dbName = new StringBuilder(dbName.ToString().Trim());
            // A name beginning with a digit or dot gets a leading "_", e.g. "1 Sales-Q2 " → "1
            // Sales Q2" → "_1 Sales Q2" → "_1_Sales_Q2".
            if (Regex.IsMatch(dbName.ToString(), @"^[.\d]"))
                dbName.Insert(0, '_');
            dbName.Replace(' ', '_');
            return dbName.ToString();
        }

        /// <summary>
        /// General and any value not listed yield an empty string.
        /// </summary>
        public static string GetExcelNumberFormat(NumberFormats format)
        {
            switch (format)
            {
                case NumberFormats.General:
                    return string.Empty;
                case NumberFormats.Accounting:
                    return AccountNumberFormat;
                case NumberFormats.Date:
                    // The date format follows the current thread culture, so the same input can
                    // give different patterns on different threads.
                    return CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
                case NumberFormats.Text:
                    return TextNumberFormat;
                case NumberFormats.Percent:
                    return PercentNumberFormat;
                default:
                    return string.Empty;
            }

        }

        /// <summary>
        /// The row flag is checked first only to pick between the two mixed modes; both flags
        /// together mean Absolute.
        /// </summary>
        private static AddressMode GetAddressMode(bool rowAbsolute, bool columnAbsolute)
        {
            if (rowAbsolute && columnAbsolute) return AddressMode.Absolute;
            if (rowAbsolute) return AddressMode.RowAbsolute;
            if (columnAbsolute) return AddressMode.ColumnAbsolute;
            return AddressMode.Relative;
        }

        private static void ToggleAddressingMode(ref bool columnAbsolute, ref bool rowAbsolute)
        {
            if (columnAbsolute && rowAbsolute)
            {
                columnAbsolute = false;
                return;
            }
            if (!columnAbsolute && rowAbsolute)
            {
                columnAbsolute = true;
                rowAbsolute = false;
                return;
            }
            if (columnAbsolute && !rowAbsolute)
            {
                columnAbsolute = false;
                return;
            }
            if (!columnAbsolute && !rowAbsolute)
            {
                columnAbsolute = true;
                rowAbsolute = true;
            }
        }

        /// <summary>
        /// textBefore is either the sheet prefix or ":" for the second cell of a range.
        /// </summary>
        private static string CreateReferenceString(bool columnAbsolute, string columnValue, bool rowAbsolute, string rowValue, string textBefore)
        {
            var newReference = new StringBuilder(textBefore);
            if (columnAbsolute)
                newReference.Append('$');
            newReference.Append(columnValue);
            if (rowAbsolute)
                newReference.Append('$');
            newReference.Append(rowValue);
            return newReference.ToString();
        }

    }
}
