// Stand-in for Excel's address handling (part of the Excel interop stand-in): A1 addresses and the
// rectangles they name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// One rectangle of cells, 1-based and inclusive.
    /// </summary>
    internal struct Area
    {
        public const int MaxRow = 1048576;
        public const int MaxColumn = 16384;

        public Area(int r1, int c1, int r2, int c2)
        {
            R1 = Math.Min(r1, r2);
            C1 = Math.Min(c1, c2);
            R2 = Math.Max(r1, r2);
            C2 = Math.Max(c1, c2);
        }

        public int R1 { get; }
        public int C1 { get; }
        public int R2 { get; }
        public int C2 { get; }
        public int Rows => R2 - R1 + 1;
        public int Columns => C2 - C1 + 1;
        public long Cells => (long)Rows * Columns;
        public bool EntireRows => C1 == 1 && C2 == MaxColumn;
        public bool EntireColumns => R1 == 1 && R2 == MaxRow;

        public bool Contains(int row, int column) => row >= R1 && row <= R2 && column >= C1 && column <= C2;

        public bool Intersects(Area other) => other.R1 <= R2 && other.R2 >= R1 && other.C1 <= C2 && other.C2 >= C1;

        public static Area Cell(int row, int column) => new Area(row, column, row, column);
    }

    internal static class A1
    {
        private static readonly Regex Part = new Regex(@"^\$?(?<col>[A-Za-z]{1,3})?\$?(?<row>[0-9]{1,7})?$");
        private static readonly Regex Reference = new Regex(@"(?:(?<sheet>'(?:[^']|'')+'|[A-Za-z_][\w\.]*)!)?(?<ref>\$?[A-Za-z]{1,3}\$?[0-9]{1,7}(?::\$?[A-Za-z]{1,3}\$?[0-9]{1,7})?)");

        public static string ColumnName(int column)
        {
            var sb = new StringBuilder();
            for (; column > 0; column = (column - 1) / 26)
            {
                sb.Insert(0, (char)('A' + (column - 1) % 26));
            }
            return sb.ToString();
        }

        public static int ColumnNumber(string letters)
        {
            int result = 0;
            foreach (char c in letters.ToUpperInvariant())
            {
                result = result * 26 + (c - 'A' + 1);
            }
            return result;
        }

        /// <summary>
        /// Splits "Sheet1!A1:B2" into the sheet name (unquoted, or null) and the address.
        /// </summary>
        public static string SplitSheet(string address, out string sheetName)
        {
            sheetName = null;
            int bang = address.LastIndexOf('!');
            if (bang < 0)
            {
                return address;
            }
            sheetName = address.Substring(0, bang);
            if (sheetName.StartsWith("'") && sheetName.EndsWith("'") && sheetName.Length > 1)
            {
                sheetName = sheetName.Substring(1, sheetName.Length - 2).Replace("''", "'");
            }
            int bracket = sheetName.LastIndexOf(']');
            if (bracket >= 0)
            {
                sheetName = sheetName.Substring(bracket + 1);
            }
            return address.Substring(bang + 1);
        }

        public static bool TryParse(string address, out List<Area> areas)
        {
            areas = new List<Area>();
            if (string.IsNullOrWhiteSpace(address))
            {
                return false;
            }
            foreach (string text in address.Split(','))
            {
                string[] ends = text.Trim().Split(':');
                if (ends.Length > 2 || !TryParsePart(ends[0], out int r1, out int c1) || !TryParsePart(ends[ends.Length - 1], out int r2, out int c2))
                {
                    return false;
                }
                // A whole column ("A:C") or a whole row ("3:5") has no row or column part.
                if ((r1 == 0) != (r2 == 0) || (c1 == 0) != (c2 == 0) || (ends.Length == 1 && (r1 == 0 || c1 == 0)))
                {
                    return false;
                }
                areas.Add(new Area(r1 == 0 ? 1 : r1, c1 == 0 ? 1 : c1, r2 == 0 ? Area.MaxRow : r2, c2 == 0 ? Area.MaxColumn : c2));
            }
            return true;
        }

        private static bool TryParsePart(string text, out int row, out int column)
        {
            row = column = 0;
            Match m = Part.Match(text.Trim());
            if (!m.Success || (!m.Groups["col"].Success && !m.Groups["row"].Success))
            {
                return false;
            }
            column = m.Groups["col"].Success ? ColumnNumber(m.Groups["col"].Value) : 0;
            row = m.Groups["row"].Success ? int.Parse(m.Groups["row"].Value, CultureInfo.InvariantCulture) : 0;
            return row <= Area.MaxRow && column <= Area.MaxColumn;
        }

        public static string Format(Area area, bool rowAbsolute, bool columnAbsolute)
        {
            string r = rowAbsolute ? "$" : string.Empty;
            string c = columnAbsolute ? "$" : string.Empty;
            if (area.EntireRows)
            {
                return r + area.R1 + ":" + r + area.R2;
            }
            if (area.EntireColumns)
            {
                return c + ColumnName(area.C1) + ":" + c + ColumnName(area.C2);
            }
            string first = c + ColumnName(area.C1) + r + area.R1;
            return area.Cells == 1 ? first : first + ":" + c + ColumnName(area.C2) + r + area.R2;
        }

        public static string QuoteSheet(string sheetName)
        {
            return Regex.IsMatch(sheetName, @"^[A-Za-z_][\w\.]*$") ? sheetName : "'" + sheetName.Replace("'", "''") + "'";
        }

        /// <summary>
        /// The A1 references a formula names: sheet (null for its own sheet) and address.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> References(string formula)
        {
            // Text in double quotes is not a reference.
            string code = Regex.Replace(formula ?? string.Empty, "\"[^\"]*\"", "\"\"");
            // Only cell addresses with an optional sheet are found by this pattern. Whole rows or
            // columns such as A:A, R1C1 references and defined names are missed, though Excel's
            // formula parser resolves them.
            foreach (Match m in Reference.Matches(code))
            {
                string sheet = m.Groups["sheet"].Success ? m.Groups["sheet"].Value.Trim('\'').Replace("''", "'") : null;
                yield return new KeyValuePair<string, string>(sheet, m.Groups["ref"].Value);
            }
        }

        public static COMException Error(string message = "Exception from HRESULT: 0x800A03EC")
        {
            return new COMException(message, unchecked((int)0x800A03EC));
        }
    }
}
