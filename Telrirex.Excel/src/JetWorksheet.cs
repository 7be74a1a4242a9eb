/*
 * Wraps one Excel worksheet and reads the add-in's tags: sheet tags sit in A1, row tags in column
 * A, column tags in row 1. Tagged is the shared scan behind most of it: it turns a row or column
 * tag into a list of indexes, last first, and the delete, hide, fit and report-option members all
 * build on that list. Small facts about the sheet are kept as string custom properties on the
 * worksheet: the add-in marker, the Word template's address and the manual page break rows. Range
 * and workbook wrappers are created for each call and are mostly disposed through using blocks.
 */
using Telrirex.Excel.Shared.Interfaces;
using GartaDex;
using GartaDex.Resources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrirex.Excel
{
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Owns the wrapped Excel.Worksheet and releases it on Dispose. Sheet-level tags (Auto, Hide,
    /// Values, Formulas ...) are kept in cell A1; row tags in column A and column tags in row 1.
    /// </summary>
    internal class JetWorksheet : IJetWorksheet
    {
        /// <summary>
        /// Names of the worksheet custom properties this class reads and writes. Each value is
        /// stored as a string.
        /// </summary>
        private const string JetWorksheetProperty = "JetWorksheet";
        private const string WordTemplateProperty = "JetWordTemplate";
        private const string ManualPageBreaksProperty = "JetManualPageBreaks";

        internal Excel.Worksheet Worksheet { get; private set; }

        /// <summary>
        /// Makes a second Dispose call do nothing.
        /// </summary>
        private bool Disposed { get; set; }

        public JetWorksheet(Excel.Worksheet worksheet)
        {
            Worksheet = worksheet ?? throw new ArgumentNullException(nameof(worksheet));
        }

        public string Name
        {
            get => Worksheet.Name;
            set => Worksheet.Name = value;
        }

        /// <summary>
        /// Wraps the workbook anew on each call. IsInDashboardMode, HasReportOptions and Duplicate
        /// each make their own wrapper.
        /// </summary>
        public JetWorkbook Parent => new JetWorkbook((Excel.Workbook)Worksheet.Parent);

        IJetWorkbook IJetWorksheet.Parent => Parent;

        /// <summary>
        /// Fixed grid size of an .xlsx sheet: 1,048,576 rows and 16,384 columns (up to column XFD).
        /// These values are not read from the sheet.
        /// </summary>
        public int MaxRows => 1048576;

        public int MaxColumns => 16384;

        public JetRange Cell(int row, int column) => new JetRange(Worksheet.Cells[row, column]);

        /// <summary>
        /// The replication members hand back ordinary ranges of this same sheet.
        /// </summary>
        public IJetRange ReplicationCell(int row, int column) => Cell(row, column);

        public JetRange Cells => new JetRange(Worksheet.Cells);

        IJetRange IJetWorksheet.Cells => Cells;

        public JetRange UsedRange => new JetRange(Worksheet.UsedRange);

        IJetRange IJetWorksheet.UsedRange => UsedRange;

        public JetRange GetRange(string address) => new JetRange(Worksheet.get_Range(address));

        /// <summary>
        /// The range spanning both ranges, whatever their size.
        /// </summary>
        public JetRange GetRange(IJetRange fromCell, IJetRange toCell)
        {
            // The corners come from each range's first and last cells. Example: B5 and A2:C3 give
            // rows 2 to 5 and columns 1 to 3, that is A2 to C5, whatever order the arguments come
            // in.
            return GetRange(ExcelReference.GetString(string.Empty, Math.Min(fromCell.Row, toCell.Row), Math.Min(fromCell.Column, toCell.Column), true, true) + ":"
                + ExcelReference.GetString(string.Empty, Math.Max(fromCell.LastRow, toCell.LastRow), Math.Max(fromCell.LastColumn, toCell.LastColumn), true, true));
        }

        public IJetRange GetReplicationRange(string address) => GetRange(address);

        public IJetRange GetReplicationRange(IJetRange fromCell, IJetRange toCell) => GetRange(fromCell, toCell);

        public JetNamedRangeCollection Names => new JetNamedRangeCollection(Worksheet.Names);

        IJetNamedRangeCollection IJetWorksheet.Names => Names;

        /// <summary>
        /// Hidden and very hidden both count as not visible.
        /// </summary>
        public bool Visible => Worksheet.Visible == Excel.XlSheetVisibility.xlSheetVisible;

        public bool IsProtected => Worksheet.ProtectContents;

        public bool DisplayPageBreaks
        {
            get => Worksheet.DisplayPageBreaks;
            set => Worksheet.DisplayPageBreaks = value;
        }

        /// <summary>
        /// A sheet with any table counts, even when the sheet's own AutoFilterMode is off.
        /// </summary>
        public bool AutoFiltersExist => Worksheet.AutoFilterMode || Worksheet.ListObjects.Count > 0;

        public bool HasTable => Worksheet.ListObjects.Count > 0;

        /// <summary>
        /// Pivot tables whose cache is not OLAP count as local. Cube-fed ones do not.
        /// </summary>
        public bool HasLocalPivotTables => PivotTables().Any(p => !p.PivotCache().OLAP);

        public PictureCellCollection PictureCells
        {
            get
            {
                var result = new PictureCellCollection();
                // Cells in the used range whose formulas contain the picture tag, searched across
                // rows.
                result.AddRange(UsedRange.FastFindContains(Shared.Enums.SearchDirection.AcrossRows, TagResources.NLPicture));
                return result;
            }
        }

        #region Tags

        /// <summary>
        /// Each access makes a new range, which the caller disposes, as every tag member below
        /// does.
        /// </summary>
        private JetRange TagCell => Cell(1, 1);

        public void AddTag(string tag, bool translate, bool markAsJetWorksheet, params string[] values)
        {
            using (var cell = TagCell)
            {
                cell.AddTag(tag, translate, values);
            }

            if (markAsJetWorksheet)
            {
                // Writes "False" to the marker, which replaces an earlier "True" that
                // WasValuesTagRemoved would have read.
                MarkAsJetWorksheet();
            }
        }

        /// <summary>
        /// These shorter overloads always mark the sheet, and the two-argument one also translates
        /// the tag.
        /// </summary>
        public void AddTag(string tag, bool translate, params string[] values) => AddTag(tag, translate, true, values);

        public void AddTag(string tag, params string[] values) => AddTag(tag, true, values);

        public string RemoveTagValue(int index, string tag)
        {
            using (var cell = TagCell)
            {
                return cell.RemoveTagValue(index, tag);
            }
        }

        public void RemoveTag(string tag)
        {
            using (var cell = TagCell)
            {
                cell.RemoveTag(tag);
            }
        }

        public string[] GetTagValues(string tag)
        {
            using (var cell = TagCell)
            {
                return cell.GetTagValues(tag);
            }
        }

        public bool ContainsTag(string tag)
        {
            using (var cell = TagCell)
            {
                return cell.ContainsTag(tag);
            }
        }

        public void InsertTagValue(int index, string tag, string value)
        {
            using (var cell = TagCell)
            {
                cell.InsertTagValue(index, tag, value);
            }
        }

        /// <summary>
        /// The tag name is a literal here, not a TagResources entry.
        /// </summary>
        public bool ContainsBreakLinksTag() => ContainsTag("BreakAllExternalLinks");

        /// <summary>
        /// A dashboard sheet's design formula sheet has the conditional Auto tag in A1.
        /// </summary>
        public bool IsInDashboardMode()
        {
            // GetFormulaSheet falls back to the report formula sheet, so a sheet without a design
            // sheet is tested through its report sheet. With neither sheet, formulaSheet is null
            // and the method returns false.
            using (var formulaSheet = (JetWorksheet)Parent.GetFormulaSheet(this, Shared.Enums.FormulaSheetType.Design))
            using (var cell = formulaSheet?.TagCell)
            {
                return cell != null && cell.ContainsTag(TagResources.Auto, true);
            }
        }

        public bool HasUserData() => ContainsTag(TagResources.UserData);

        public void MarkAsJetWorksheet(bool? wasValuesTagRemoved = null)
        {
            // Only an explicit true stores "True"; null and false both store "False".
            // IsJetWorksheet depends only on the property being there, not on its value.
            SetProperty(JetWorksheetProperty, wasValuesTagRemoved == true ? bool.TrueString : bool.FalseString);
        }

        public void MarkAsTelrirexWorksheet() => MarkAsJetWorksheet();

        internal bool IsJetWorksheet => GetProperty(JetWorksheetProperty) != null;

        internal bool WasValuesTagRemoved => GetProperty(JetWorksheetProperty) == bool.TrueString;

        private string GetProperty(string name)
        {
            foreach (Excel.CustomProperty property in Worksheet.CustomProperties)
            {
                // Names are compared with case, and the first match wins.
                if (property.Name == name)
                {
                    return Convert.ToString(property.Value);
                }
            }

            return null;
        }

        private void SetProperty(string name, string value)
        {
            foreach (Excel.CustomProperty property in Worksheet.CustomProperties)
            {
                if (property.Name == name)
                {
                    // The old property is deleted and added again rather than edited. The loop
                    // breaks right away, so the collection is not walked after it has changed.
                    property.Delete();
                    break;
                }
            }

            // A null value removes the property and adds nothing. DeleteEditWordTemplate relies on
            // this.
            if (value != null)
            {
                Worksheet.CustomProperties.Add(name, value);
            }
        }

        #endregion

        #region Rows and columns tagged Auto, Hide and Fit

        /// <summary>
        /// Row numbers whose column A (or column numbers whose row 1) carries the tag, last first
        /// so that deleting them in turn keeps the others in place.
        /// </summary>
        private List<int> Tagged(string tag, bool rows)
        {
            var result = new List<int>();
            using (var used = UsedRange)
            {
                // Scans from row or column 1 up to the used range's last row or column, so a tag
                // above or left of the used range is still read from A1.
                int last = rows ? used.LastRow : used.LastColumn;
                string address = rows ? "A1:A" + last : "A1:" + ExcelReference.GetColumnLetter(last) + "1";
                object[,] values = GetRange(address).ValueList;
                for (int i = 1; i <= last; i++)
                {
                    // The value array is one-based, as Excel returns it, so i lines up with the
                    // sheet's row or column number.
                    if (JetTags.ValueContainsTag(Convert.ToString(rows ? values[i, 1] : values[1, i]), tag))
                    {
                        result.Add(i);
                    }
                }
            }

            // Example: rows 3 and 7 tagged gives [7, 3]. Deleting row 7 first leaves row 3 where
            // it was.
            result.Reverse();
            return result;
        }

        /// <summary>
        /// row true gives the whole row at index; false gives the whole column.
        /// </summary>
        private JetRange Line(int index, bool row) => row ? Cell(index, 1).EntireRow : Cell(1, index).EntireColumn;

        public void DeleteAutoRows() => Tagged(TagResources.Auto, true).ForEach(r => Line(r, true).Delete());

        public void DeleteAutoColumns() => Tagged(TagResources.Auto, false).ForEach(c => Line(c, false).Delete());

        public void DeleteAutoHidden()
        {
            // ToList runs every Hidden check before the first delete, and deletions go bottom up.
            // Rows are handled before columns. Tagged lines that are visible stay.
            Tagged(TagResources.Hide, true).Where(r => Line(r, true).Hidden).ToList().ForEach(r => Line(r, true).Delete());
            Tagged(TagResources.Hide, false).Where(c => Line(c, false).Hidden).ToList().ForEach(c => Line(c, false).Delete());
        }

        public void AutoHide() => SetHidden(true);

        public void AutoUnhide() => SetHidden(false);

        private void SetHidden(bool hidden)
        {
            // The same Hide tag drives both rows and columns, and AutoUnhide shows all of them
            // again.
            Tagged(TagResources.Hide, true).ForEach(r => Line(r, true).Hidden = hidden);
            Tagged(TagResources.Hide, false).ForEach(c => Line(c, false).Hidden = hidden);
        }

        /// <summary>
        /// Only columns take the Fit tag. Each column is fitted through its row 1 cell.
        /// </summary>
        public void AutoFit() => Tagged(TagResources.Fit, false).ForEach(c => Cell(1, c).AutoFitColumn());

        public void CollapseOutline(int visibleLevel)
        {
            using (var used = UsedRange)
            {
                // Rows below the used range are left as they are.
                for (int row = 1; row <= used.LastRow; row++)
                {
                    using (var cell = Cell(row, 1))
                    using (var line = cell.EntireRow)
                    {
                        // A row is shown again when its level is at or under visibleLevel.
                        // Example: with visibleLevel 1, the workbook's CollapseOutline hides every
                        // row of level 2 or more.
                        line.Hidden = cell.OutlineLevel > visibleLevel;
                    }
                }
            }
        }

        public void DeleteAutoPictures()
        {
            // The match is exact and the list is copied before deleting, so Shapes does not change
            // during enumeration.
            foreach (Excel.Shape shape in Worksheet.Shapes.Cast<Excel.Shape>().Where(s => s.Name == TagResources.AutoPicture).ToList())
            {
                shape.Delete();
            }
        }

        public void RemoveDrilldownButton()
        {
            // A prefix match, so it also removes shapes whose names only begin with "Drilldown".
            // ShowDrilldownButton names its picture exactly that.
            foreach (Excel.Shape shape in Worksheet.Shapes.Cast<Excel.Shape>().Where(s => s.Name.StartsWith("Drilldown")).ToList())
            {
                shape.Delete();
            }
        }

        /// <summary>
        /// Clears the range the sheet reserves under the name Reserved, if it has one.
        /// </summary>
        public void DeleteReservedRange()
        {
            using (var names = Names)
            {
                // Only a name called Reserved that matches for this sheet is looked at. If its
                // range is not a JetRange, nothing is deleted.
                if (names.Contains("Reserved", Name))
                {
                    (names["Reserved"].Range as JetRange)?.Delete();
                }
            }
        }

        #endregion

        #region Tables, pivot tables and charts

        public IJetListObject AddTable(string address, string name)
        {
            // xlYes makes the first row of the address the table's headers.
            var table = Worksheet.ListObjects.Add(Excel.XlListObjectSourceType.xlSrcRange, Worksheet.get_Range(address), null, Excel.XlYesNoGuess.xlYes);
            if (!string.IsNullOrEmpty(name))
            {
                // Names longer than JetListObject.MaxNameLength are cut to that length; shorter
                // ones are used unchanged.
                table.Name = name.Length > JetListObject.MaxNameLength ? name.Substring(0, JetListObject.MaxNameLength) : name;
            }
            return new JetListObject(table);
        }

        /// <summary>
        /// With jetTablesOnly, only tables over cells tagged AutoTable go.
        /// </summary>
        public void DeleteTables(bool jetTablesOnly)
        {
            // Copied to a list first, because deleting tables changes ListObjects.
            foreach (Excel.ListObject table in Worksheet.ListObjects.Cast<Excel.ListObject>().ToList())
            {
                using (var jetTable = new JetListObject(table))
                using (var range = jetTable.Range)
                {
                    // A table counts as the add-in's when its range holds the AutoTable tag or
                    // when column A of its first row does.
                    if (!jetTablesOnly || range.ContainsTag(TagResources.AutoTable) || Cell(range.Row, 1).ContainsTag(TagResources.AutoTable))
                    {
                        jetTable.Delete();
                    }
                }
            }
        }

        public void RemoveAutoFilters()
        {
            foreach (Excel.ListObject table in Worksheet.ListObjects)
            {
                // The tables stay; only their filter buttons and the sheet's own AutoFilter are
                // turned off.
                table.ShowAutoFilter = false;
            }
            Worksheet.AutoFilterMode = false;
        }

        private IEnumerable<Excel.PivotTable> PivotTables() => ((Excel.PivotTables)Worksheet.PivotTables()).Cast<Excel.PivotTable>();

        public IEnumerable<string> GetPivotTableNames(string connectionName = "") => PivotTables().Select(p => p.Name).ToList();

        public void UpdatePivotTables(bool throwException = true, bool supportsCubes = false)
        {
            foreach (var pivotTable in PivotTables())
            {
                try
                {
                    // Cube-fed pivot tables are refreshed only when supportsCubes is set. All
                    // other pivot tables are always refreshed.
                    if (supportsCubes || !pivotTable.PivotCache().OLAP)
                    {
                        pivotTable.RefreshTable();
                    }
                }
                catch (Exception ex) when (!throwException)
                {
                    // The filter only catches errors when throwException is false: the error is
                    // logged and the next table is refreshed. Otherwise the first error stops the
                    // loop and reaches the caller.
                    JetLogger.Instance.Log(ex);
                }
            }
        }

        public int GetPivotCacheIndex(string pivotTableName)
        {
            var names = GetPivotTableNames().ToList();
            // One-based position among this sheet's pivot tables; 0 when no name matches, because
            // FindIndex returns -1.
            return names.FindIndex(n => n.IsEquivalentTo(pivotTableName)) + 1;
        }

        public IJetRange[] GetPivotTableRanges() => PivotTables().Select(p => (IJetRange)new JetRange(p.TableRange2)).ToArray();

        /// <summary>
        /// The list is built at once. The caller owns and disposes the chart wrappers, as
        /// JetWorkbook.GetCharts states.
        /// </summary>
        public IEnumerable<IJetChart> GetCharts() => ((Excel.ChartObjects)Worksheet.ChartObjects()).Cast<Excel.ChartObject>().Select(c => (IJetChart)new TelrirexChart(c)).ToList();

        #endregion

        #region Sheets

        public JetWorksheet Duplicate(string sheetName)
        {
            // The copy goes right after this sheet. The next line relies on Excel making the new
            // copy the active sheet.
            Worksheet.Copy(Type.Missing, Worksheet);
            var copy = Parent.ActiveWorksheet;
            using (var worksheets = Parent.Worksheets)
            {
                // GetValidSheetName is given a check against the names already in the workbook.
                copy.Name = ExcelUtility.GetValidSheetName(sheetName, name => worksheets.Contains(name));
            }
            return copy;
        }

        IJetWorksheet IJetWorksheet.Duplicate(string sheetName) => Duplicate(sheetName);

        public void Activate() => Worksheet.Activate();

        public void Delete() => Worksheet.Delete();

        /// <summary>
        /// Very hidden sheets cannot be unhidden from Excel's own interface, while plain hidden
        /// ones can.
        /// </summary>
        public void Hide(bool veryHidden) => Worksheet.Visible = veryHidden ? Excel.XlSheetVisibility.xlSheetVeryHidden : Excel.XlSheetVisibility.xlSheetHidden;

        public void Show() => Worksheet.Visible = Excel.XlSheetVisibility.xlSheetVisible;

        public void Protect() => Worksheet.Protect();

        public bool Unprotect()
        {
            try
            {
                Worksheet.Unprotect();
                return true;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                JetLogger.Instance.Log(ex);
                return false;
            }
        }

        public bool ContainsFormulas(params string[] functionNames)
        {
            using (var used = UsedRange)
            {
                return used.ContainsFormulas(functionNames);
            }
        }

        public IJetRange FindFirstError(IJetWorksheet formulaSheet, params string[] functionNames)
        {
            using (var used = UsedRange)
            {
                return used.FindFirstError(formulaSheet, functionNames);
            }
        }

        public object Evaluate(object formula) => Worksheet.Evaluate(formula);

        /// <summary>
        /// Writes this sheet's formulas at the same addresses of the given sheet.
        /// </summary>
        public bool TryCopyFormulasTo(IJetWorksheet sheet, bool useLocal, bool useFallback)
        {
            using (var used = UsedRange)
            using (var target = sheet.GetReplicationRange(used.GetAddress()))
            {
                // The target range has the same address as this sheet's used range. useLocal picks
                // formulas written in Excel's local language and separators instead of the
                // invariant form.
                return target.TrySetFormulaList(useLocal ? used.FormulaLocalList : used.FormulaList, useLocal, useFallback);
            }
        }

        public void SaveFormulasTo(IJetWorksheet sheet) => SaveFormulasTo(sheet, false);

        /// <summary>
        /// The success flag is dropped, and fallback is always allowed.
        /// </summary>
        public void SaveFormulasTo(IJetWorksheet sheet, bool useLocal) => TryCopyFormulasTo(sheet, useLocal, true);

        #endregion

        #region Report options

        public bool HasReportOptions()
        {
            // Looks across the whole workbook's report sheets, not just this sheet.
            using (var workbook = Parent)
            using (var options = workbook.GetReportOptionsSheet())
            {
                return options != null;
            }
        }

        /// <summary>
        /// One option per row tagged Option in column A; the Title, Value and Lookup tags of row 1
        /// give the columns of its title, value and lookup range.
        /// </summary>
        public ReportOptionCollection GetReportOptions()
        {
            var result = new ReportOptionCollection();
            // Tagged returns columns last first, so LastOrDefault picks the leftmost one. Example:
            // Title in columns 2 and 5 gives [5, 2], so column 2 is used. With no tag the value is
            // 0.
            var titleColumn = Tagged(TagResources.Title, false).LastOrDefault();
            result.TitleColumn = titleColumn;
            result.ValueColumn = Tagged(TagResources.Value, false).LastOrDefault();
            result.LookupColumn = Tagged(TagResources.Lookup, false).LastOrDefault();
            result.TooltipColumn = Tagged(TagResources.Tooltip, false).LastOrDefault();

            // Enumerable.Reverse undoes Tagged's order without changing the list, so options are
            // added top to bottom. Example: Option rows [9, 4] are read as 4, then 9.
            foreach (int row in Enumerable.Reverse(Tagged(TagResources.Option, true)))
            {
                // A column number of 0 means the tag is missing: Title is then empty, while
                // Tooltip and both ranges are null.
                result.Add(new ReportOption
                {
                    Row = row,
                    Title = titleColumn > 0 ? Cell(row, titleColumn).ValueString : string.Empty,
                    Tooltip = result.TooltipColumn > 0 ? Cell(row, result.TooltipColumn).ValueString : null,
                    ValueRange = result.ValueColumn > 0 ? Cell(row, result.ValueColumn) : null,
                    LookupRange = result.LookupColumn > 0 ? Cell(row, result.LookupColumn) : null
                });
            }

            return result;
        }

        #endregion

        #region Page breaks, files and the Word template

        public void RestoreManualPageBreaks()
        {
            // The property holds comma-separated row numbers. A missing value restores nothing,
            // empty entries are skipped, and each remaining entry must parse as an integer.
            foreach (string row in (GetProperty(ManualPageBreaksProperty) ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                using (var cell = Cell(int.Parse(row), 1))
                using (var line = cell.EntireRow)
                {
                    line.PageBreak = Excel.XlPageBreak.xlPageBreakManual;
                }
            }
        }

        /// <summary>
        /// True as soon as the property exists, even with no rows in it.
        /// </summary>
        public bool ManualPageBreaksMarked() => GetProperty(ManualPageBreaksProperty) != null;

        public void SaveAsHtml(string path) => Worksheet.SaveAs(path, Excel.XlFileFormat.xlHtml);

        public void SaveAsCsv(string path) => Worksheet.SaveAs(path, Excel.XlFileFormat.xlCSV);

        public void SaveAsTxt(string path) => Worksheet.SaveAs(path, Excel.XlFileFormat.xlCurrentPlatformText);

        /// <summary>
        /// The first pivot table's cells as comma-separated lines.
        /// </summary>
        public void SavePivotTableAsCsv(string path)
        {
            // Only the sheet's first pivot table is written.
            var pivotTable = PivotTables().FirstOrDefault();
            var lines = new List<string>();
            if (pivotTable != null)
            {
                using (var range = new JetRange(pivotTable.TableRange2))
                {
                    object[,] values = range.ValueList;
                    for (int i = 1; i <= values.GetLength(0); i++)
                    {
                        // Example: a 2-by-3 table range gives two lines of three fields each, in
                        // row order.
                        lines.Add(string.Join(",", Enumerable.Range(1, values.GetLength(1)).Select(j => Convert.ToString(values[i, j]))));
                    }
                }
            }
            // The file is written even when there is no pivot table, and then it is empty.
            System.IO.File.WriteAllLines(path, lines);
        }

        public void DeleteEditWordTemplate() => SetProperty(WordTemplateProperty, null);

        /// <summary>
        /// Records the sheet's used range as the range the Word template shows.
        /// </summary>
        public void UpdateWordTemplate()
        {
            using (var used = UsedRange)
            {
                // Stores the address the used range has now. Cells added later fall outside it
                // until this runs again.
                SetProperty(WordTemplateProperty, used.GetAddress());
            }
        }

        /// <summary>
        /// The range the Word template shows, or null when the sheet has none.
        /// </summary>
        public object OpenWordTemplate()
        {
            string address = GetProperty(WordTemplateProperty);
            // The range is returned as object and belongs to the caller. HasWordTemplate disposes
            // it after its null test.
            return address == null ? null : GetRange(address);
        }

        #endregion

        /// <summary>
        /// Two wrappers are equal when the sheet names and the workbook names both match. Each
        /// comparison makes two workbook wrappers through Parent.
        /// </summary>
        public override bool Equals(object obj) => obj is JetWorksheet other && other.Name == Name && other.Parent.Name == Parent.Name;

        /// <summary>
        /// The hash uses only the sheet name, which equal wrappers always share, so it agrees with
        /// Equals.
        /// </summary>
        public override int GetHashCode() => Name.GetHashCode();

        public void Dispose()
        {
            if (!Disposed)
            {
                try
                {
                    // As in JetWorkbook, a failed release is logged, and the flag below still
                    // keeps the release from being tried again.
                    Marshal.ReleaseComObject(Worksheet);
                }
                catch (Exception e)
                {
                    JetLogger.Instance.Log(e);
                }

                Disposed = true;
            }
        }
    }
}
