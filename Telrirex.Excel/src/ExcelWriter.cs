/*
 * Writes formulas, formatting, named ranges and sheet names into a TelrirexWorkbook. Callers give
 * zero-based locations, which become Excel's one-based rows, columns and sheet indexes. Write
 * replaces {n} placeholders in the formula text with the address or name of the n-th reference,
 * then stores the text as a cell formula through a one-element, one-based array. Format copies
 * FormatInfo onto the target range, and AddNamedLocation replaces any existing name in the same
 * scope. InitSheet adds blank sheets until the index exists and then renames that sheet, while
 * GetRange and GetSheet share the index conversion and bounds checks.
 */
using Telrirex.Excel.Shared;
using Telrirex.Excel.Shared.Interfaces;
using Telrirex.Excel.Shared.Models;
using GartaDex;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using Regex = GartaDex.Regex;

namespace Telrirex.Excel
{
    internal class ExcelWriter
    {
        /// <summary>
        /// Write and Format check this for null before use.
        /// </summary>
        private TelrirexWorkbook Workbook { get; set; }

        public ExcelWriter(TelrirexWorkbook workbook)
        {
            Workbook = workbook;
        }

        /// <summary>
        /// References are resolved in order, so {0} maps to references[0]; an address is
        /// sheet-qualified when its reference lies on a different sheet than location.
        /// </summary>
        public void Write(string value, Location location, params Reference[] references)
        {
            if (Workbook == null)
            {
                throw new InvalidOperationException("The workbook cannot be null.");
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            var referenceAddresses = new List<string>();
            foreach (var reference in references)
            {
                AddReference(referenceAddresses, reference, location);
            }

            // Matches digits in braces such as {15}. NextMatch walks the original text, so
            // replacements made in value do not shift later matches.
            Match match = Regex.Match(value, "(?<cellRefs>{[0-9]+})");
            // Holds placeholders already substituted; Replace swaps every occurrence at once, so
            // "={0}+{1}+{0}" with addresses A1 and B2 becomes "=A1+B2+A1" and the second {0} match
            // is skipped.
            var hashSet = new HashSet<string>();
            while (match.Success)
            {
                var refGroup = match.Groups["cellRefs"];
                // Check if we have reference already.
                if (!hashSet.Contains(refGroup.Value))
                {
                    // Extract the index of the reference inside the braces (eg. {15}). Make sure
                    // the index is a valid index into referenceAddresses.
                    int placeHolderIndex = int.Parse(refGroup.Value.Substring(1, refGroup.Value.Length - 2));
                    // A placeholder beyond the supplied references, e.g. {2} with two references,
                    // throws before anything is written.
                    if (placeHolderIndex > referenceAddresses.Count - 1)
                    {
                        throw new ArgumentOutOfRangeException("references", "Substitution reference not a valid index in referenceAddresses.");
                    }

                    hashSet.Add(refGroup.Value);
                    value = value.Replace(refGroup.Value, referenceAddresses[placeHolderIndex]);
                }

                match = match.NextMatch();
            }

            ITelrirexRange range = GetRange(location);
            // A 1x1 array with lower bounds of 1 matches the one-based indexing Excel uses for
            // range values.
            object[,] values = (object[,])Array.CreateInstance(typeof(object), new[] { 1, 1 }, new[] { 1, 1 });
            values[1, 1] = GetCellFormula(value);
            range.TrySetFormulaList(values, false, true);
        }

        public void Format(FormatInfo formatInfo, Location location)
        {
            if (Workbook == null)
            {
                throw new InvalidOperationException("The workbook cannot be null.");
            }

            if (formatInfo == null)
            {
                throw new ArgumentNullException(nameof(formatInfo));
            }

            ITelrirexRange range = GetRange(location);
            range.Bold = formatInfo.Bold;
            range.Italic = formatInfo.Italics;
            range.BackgroundColor = formatInfo.BackgroundColor;
            range.FontColor = formatInfo.ForegroundColor;
            range.HorizontalAlignment = formatInfo.HorizontalAlignment;
            range.SetIndentLevel(formatInfo.Indent);
            // A font size of zero or less leaves the current size unchanged.
            if (formatInfo.FontSize > 0)
            {
                range.SetFontSize(formatInfo.FontSize);
            }
            // Borders must not be null, since ForEach is called on it directly.
            formatInfo.Borders.ForEach(border => range.SetBorder(border.Index, border.Style, border.Weight, border.Color));
            SetNumberFormat(range, formatInfo.NumberFormat, formatInfo.CustomNumberFormat);
        }

        /// <summary>
        /// Sheet-local names go into the sheet's collection and others into the workbook's; the
        /// collection is disposed when done, and an existing name is deleted before Add.
        /// </summary>
        public void AddNamedLocation(NamedLocation namedLocation)
        {
            ITelrirexWorksheet sheet = Workbook.Worksheets[namedLocation.Location.GridIndex + 1];

            using (ITelrirexNamedRangeCollection namedRanges = namedLocation.IsSheetLocal ? sheet.Names : (ITelrirexNamedRangeCollection)Workbook.Names)
            {
                if (namedRanges.Contains(namedLocation.Name))
                {
                    namedRanges.Delete(namedLocation.Name);
                }

                // Negative zero-based coordinates count back from the sheet end: an End.Y of -1
                // becomes row 1048576, the last row, and -2 becomes 1048575.
                int yStart = NormalizeExcelCoordinate(namedLocation.Location.Start.Y + 1, 1048576);
                int xStart = NormalizeExcelCoordinate(namedLocation.Location.Start.X + 1, 16384);
                int yEnd = NormalizeExcelCoordinate(namedLocation.Location.End.Y + 1, 1048576);
                int xEnd = NormalizeExcelCoordinate(namedLocation.Location.End.X + 1, 16384);
                // The address carries no sheet name; the sheet is fixed by resolving the range on
                // the chosen sheet.
                string replicationRangeAddress = ExcelReference.GetString(string.Empty, yStart, xStart, true, true) + ":" + ExcelReference.GetString(string.Empty, yEnd, xEnd, true, true);
                var range = sheet.GetReplicationRange(replicationRangeAddress);
                namedRanges.Add(namedLocation.Name, range, namedLocation.AddressMode);
            }
        }

        /// <summary>
        /// index is zero-based; sheetName must be non-empty, at most 31 characters, and free of \ /
        /// * ? [ and ].
        /// </summary>
        public void InitSheet(int index, string sheetName)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            if (string.IsNullOrEmpty(sheetName))
            {
                throw new ArgumentNullException(nameof(sheetName));
            }

            if (Regex.IsMatch(sheetName, "[\\\\/\\*\\?\\[\\]]"))
            {
                throw new ArgumentException(nameof(sheetName));
            }

            if (sheetName.Length > 31)
            {
                throw new ArgumentException("The sheet name cannot exceed 31 characters in length.", nameof(sheetName));
            }

            // Appends sheets until the index exists, e.g. index 3 on a one-sheet workbook adds
            // three sheets so that Worksheets[4] exists.
            while (index + 1 > Workbook.Worksheets.Count)
            {
                Workbook.Worksheets.Add(null, false);
            }

            Workbook.Worksheets[index + 1].Name = sheetName;
        }

        private void SetNumberFormat(ITelrirexRange range, NumberFormats format, string customNumberFormat)
        {
            // A non-empty custom format string takes precedence over the enumerated format.
            if (!string.IsNullOrEmpty(customNumberFormat))
            {
                range.NumberFormat = customNumberFormat;
                return;
            }
            range.SetNumberFormat(format);
        }

        private ITelrirexWorksheet GetSheet(int sheetIndex)
        {
            // The zero-based index must map to an existing one-based worksheet; unlike InitSheet,
            // no sheets are created here.
            if (sheetIndex >= 0 && sheetIndex + 1 <= Workbook.Worksheets.Count)
            {
                return Workbook.Worksheets[sheetIndex + 1];
            }
            throw new ArgumentOutOfRangeException(nameof(sheetIndex));
        }

        private ITelrirexRange GetRange(Location location)
        {
            ITelrirexWorksheet sheet = GetSheet(location.GridIndex);
            // Negative coordinates are rejected here, unlike AddNamedLocation, which counts them
            // back from the sheet end.
            if (location.Start.X < 0 || location.Start.Y < 0 || location.End.X < 0 || location.End.Y < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(location));
            }

            // A single-cell location is returned directly without building a two-corner range.
            if (location.Start.Equals(location.End))
            {
                return sheet.ReplicationCell(location.Start.Y + 1, location.Start.X + 1);
            }

            ITelrirexRange startRange = sheet.ReplicationCell(location.Start.Y + 1, location.Start.X + 1);
            ITelrirexRange endRange = sheet.ReplicationCell(location.End.Y + 1, location.End.X + 1);
            return sheet.GetReplicationRange(startRange, endRange);
        }

        private string GetCellFormula(string value)
        {
            // For example, 'abc is written as ''abc.
            if (value.StartsWith("'"))
            {
                // leading tick marks are processed differently in .Formula and .Text
                // so a leading tick mark being converted to an escape char in .Text
                // does not get parsed as anything special in .Formula
                value = "'" + value;
            }
            return value;
        }

        private void AddReference(List<string> referenceAddresses, Reference reference, Location location)
        {
            // This check runs before the name test, so even named references need a non-negative
            // start corner.
            if (reference.Location.Start.X < 0 || reference.Location.Start.Y < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(reference), "Locations");
            }

            // If reference.Name has a valid value, it means that reference is a named range. No
            // need to calculate anything, simply add reference.Name to the list.
            if (!string.IsNullOrEmpty(reference.Name))
            {
                referenceAddresses.Add(reference.Name);
                return;
            }

            ITelrirexRange range = GetRange(reference.Location);

            // Determine whether or not we're generating a sheet-local address for this
            // reference based on whether the target is on another sheet.
            bool nonlocal = reference.Location.GridIndex != location.GridIndex;
            referenceAddresses.Add(range.GetAddress(reference.AddressMode, nonlocal));
        }

        /// <summary>
        /// Values of 1 or more pass unchanged; smaller ones become limit + coordinate, e.g. 0 with
        /// limit 16384 becomes 16384.
        /// </summary>
        private int NormalizeExcelCoordinate(int coordinate, int limit)
        {
            if (coordinate < 1)
            {
                coordinate = limit + coordinate;
            }
            return coordinate;
        }
    }
}
