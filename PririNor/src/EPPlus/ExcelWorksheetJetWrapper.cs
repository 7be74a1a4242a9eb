/*
 * Adapts an EPPlus worksheet to the engine's IJetWorksheet interface. Engine markers are kept as
 * tag text: sheet-level tags in cell A1, per-row tags in column A and per-column tags in row 1,
 * all parsed and rewritten through JetTags. Each tag method reads A1's text, lets JetTags produce
 * a new string and writes that string back, so every tag change rewrites the whole cell. The scans
 * that read row and column tags start at index 2, which leaves A1 to the sheet tags. Methods that
 * walk the used area return early or do nothing when the sheet has no cells, because Dimension is
 * then null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GartaDex;
using GartaDex.Resources;
using OfficeOpenXml;
using Telrirex.Excel;
using Telrirex.Excel.Shared.Interfaces;

namespace PririNor.EPPlus
{
    /// <summary>
    /// Wraps an EPPlus worksheet to implement IJetWorksheet. Tags are read from and written to A1.
    /// Members that need Excel itself (windows, Word templates, HTML export, page-break display,
    /// pivot refresh) throw NotSupportedException: the engine runs without Excel.
    /// </summary>
    internal class ExcelWorksheetJetWrapper : IJetWorksheet
    {
        /// <summary>
        /// Never null, as the constructor checks; this wrapper holds no other state.
        /// </summary>
        private readonly ExcelWorksheet myWorksheet;

        public ExcelWorksheetJetWrapper(ExcelWorksheet worksheet)
        {
            myWorksheet = worksheet ?? throw new ArgumentNullException(nameof(worksheet));
        }

        /// <summary>
        /// Every tag operation goes through this cell, and a fresh range object is fetched on each
        /// access.
        /// </summary>
        private ExcelRange TagCell => myWorksheet.Cells[1, 1];

        /// <summary>
        /// Builds the exception without throwing it; callers write throw NotSupported(nameof(...))
        /// so the member's name ends up in the message.
        /// </summary>
        private static NotSupportedException NotSupported(string member) => new NotSupportedException(member + " needs Excel and is not available in the report engine.");

        public string Name
        {
            get => myWorksheet.Name;
            set => myWorksheet.Name = value;
        }

        /// <summary>
        /// A single-cell range, with 1-based row and column as in EPPlus.
        /// </summary>
        public IJetRange ReplicationCell(int row, int column) => new ExcelRangeJetWrapper(myWorksheet.Cells[row, column]);

        /// <summary>
        /// Spans the whole sheet up to the EPPlus row and column limits, not just the used cells.
        /// </summary>
        public IJetRange Cells => new ExcelRangeJetWrapper(myWorksheet.Cells[1, 1, ExcelPackage.MaxRows, ExcelPackage.MaxColumns]);

        /// <summary>
        /// Copies the sheet, right after this one.
        /// </summary>
        public IJetWorksheet Duplicate(string sheetName)
        {
            // Add with a source sheet copies that sheet and appends the copy at the end of the
            // workbook; MoveAfter then places the copy directly after this sheet.
            ExcelWorksheet copy = myWorksheet.Workbook.Worksheets.Add(sheetName, myWorksheet);
            myWorksheet.Workbook.Worksheets.MoveAfter(copy.Name, myWorksheet.Name);
            return new ExcelWorksheetJetWrapper(copy);
        }

        public void AddTag(string tag, bool translate, bool markAsJetWorksheet, params string[] values)
        {
            // The tag is written before Auto is added, and MarkAsJetWorksheet adds Auto only when
            // A1 does not already have it.
            AddTag(tag, translate, values);
            if (markAsJetWorksheet)
                MarkAsJetWorksheet();
        }

        /// <summary>
        /// Reads A1 as a string, lets JetTags return the updated text and writes that text back to
        /// A1.
        /// </summary>
        public void AddTag(string tag, bool translate, params string[] values) => TagCell.Value = JetTags.AddTag(TagCell.Value.ExtractString(), tag, translate, values);

        public void AddTag(string tag, params string[] values) => AddTag(tag, false, values);

        /// <summary>
        /// Removes the value at index from the tag and returns it (null when there is none).
        /// </summary>
        public string RemoveTagValue(int index, string tag)
        {
            List<string> values = GetTagValues(tag).ToList();
            // An index outside the current values leaves A1 unchanged and returns null.
            if (index < 0 || index >= values.Count)
                return null;

            string removed = values[index];
            values.RemoveAt(index);
            // The tag is rebuilt by removing it and adding it again with the remaining values.
            // Example: with values a, b, c and index 1, the method returns b and the tag is
            // rewritten with a and c.
            RemoveTag(tag);
            AddTag(tag, values.ToArray());
            return removed;
        }

        public void RemoveTag(string tag) => TagCell.Value = JetTags.RemoveTag(TagCell.Value.ExtractString(), tag);

        public string[] GetTagValues(string tag) => JetTags.GetTagValues(TagCell.Value.ExtractString(), tag);

        public bool ContainsTag(string tag) => JetTags.ValueContainsTag(TagCell.Value.ExtractString(), tag);

        public void InsertTagValue(int index, string tag, string value) => TagCell.Value = JetTags.InsertTagValue(TagCell.Value.ExtractString(), index, tag, value);

        public IJetWorkbook Parent => throw NotSupported(nameof(Parent));

        public IJetRange GetReplicationRange(IJetRange fromCell, IJetRange toCell)
        {
            // Uses only the row and column of each argument's first cell, so the result runs from
            // fromCell's corner to toCell's.
            return new ExcelRangeJetWrapper(myWorksheet.Cells[fromCell.Row, fromCell.Column, toCell.Row, toCell.Column]);
        }

        public IJetRange GetReplicationRange(string address) => new ExcelRangeJetWrapper(myWorksheet.Cells[address]);

        /// <summary>
        /// Null, rather than an empty range, for a sheet with no cells; otherwise the used area
        /// that EPPlus reports, which may start below or to the right of A1.
        /// </summary>
        public IJetRange UsedRange => myWorksheet.Dimension == null ? null : new ExcelRangeJetWrapper(myWorksheet.Cells[myWorksheet.Dimension.Address]);

        public bool IsInDashboardMode() => ContainsTag(JetTags.Dashboard);

        public void Activate() => myWorksheet.Select();

        public void Delete() => myWorksheet.Workbook.Worksheets.Delete(myWorksheet);

        /// <summary>
        /// Deletes the columns tagged Auto in row 1, right to left.
        /// </summary>
        public void DeleteAutoColumns()
        {
            if (myWorksheet.Dimension == null)
                return;
            // Runs right to left so that deleting a column does not shift the columns still to be
            // checked; column A is never examined or deleted. Example: with columns 3 and 4
            // tagged, 4 goes first and then 3. Going left to right would move column 4 into
            // position 3 after the first delete, and it would be skipped.
            for (int column = myWorksheet.Dimension.End.Column; column >= 2; column--)
            {
                // Text is the formatted display text of the cell in row 1.
                if (JetTags.ValueContainsTag(myWorksheet.Cells[1, column].Text, JetTags.Auto))
                    myWorksheet.DeleteColumn(column);
            }
        }

        /// <summary>
        /// Deletes the rows tagged Auto in column A, bottom to top.
        /// </summary>
        public void DeleteAutoRows()
        {
            if (myWorksheet.Dimension == null)
                return;
            // Bottom to top for the same reason as in DeleteAutoColumns; row 1 holds the column
            // tags and is always kept.
            for (int row = myWorksheet.Dimension.End.Row; row >= 2; row--)
            {
                if (JetTags.ValueContainsTag(myWorksheet.Cells[row, 1].Text, JetTags.Auto))
                    myWorksheet.DeleteRow(row);
            }
        }

        /// <summary>
        /// Shows the rows and columns the engine hid.
        /// </summary>
        public void DeleteAutoHidden() => AutoUnhide();

        public void DeleteAutoPictures()
        {
            // ToList takes a snapshot of the matches so that removing from Drawings does not
            // disturb the enumeration. Matching is by name prefix and is case sensitive.
            foreach (var picture in myWorksheet.Drawings.Where(d => d.Name.StartsWith(JetTags.AutoPicture)).ToList())
                myWorksheet.Drawings.Remove(picture);
        }

        public void DeleteReservedRange() => throw NotSupported(nameof(DeleteReservedRange));

        /// <summary>
        /// Deletes the tables (all, or only those whose first data row is tagged AutoTable), keeping
        /// their cells.
        /// </summary>
        public void DeleteTables(bool jetTablesOnly)
        {
            // The test looks in column A of the row below the table's first row, which is the
            // first data row when the table has a header. ToList takes a snapshot before Delete
            // changes the collection.
            foreach (var table in myWorksheet.Tables.Where(t => !jetTablesOnly || JetTags.ValueContainsTag(myWorksheet.Cells[t.Address.Start.Row + 1, 1].Text, JetTags.AutoTable)).ToList())
                myWorksheet.Tables.Delete(table);
        }

        public bool AutoFiltersExist => myWorksheet.AutoFilterAddress != null;

        public IEnumerable<string> GetPivotTableNames(string connectionName = "") => myWorksheet.PivotTables.Select(p => p.Name).ToList();

        public void UpdatePivotTables(bool throwException = true, bool supportsCubes = false) => throw NotSupported(nameof(UpdatePivotTables));

        public int GetPivotCacheIndex(string pivotTableName) => throw NotSupported(nameof(GetPivotCacheIndex));

        /// <summary>
        /// One range per pivot table, from the address EPPlus stores for it. Pivot tables are not
        /// refreshed here, so this is the area as it was saved.
        /// </summary>
        public IJetRange[] GetPivotTableRanges() => myWorksheet.PivotTables.Select(p => (IJetRange)new ExcelRangeJetWrapper(myWorksheet.Cells[p.Address.Address])).ToArray();

        /// <summary>
        /// Checks column A from row 2 to the last used row. Example: a last row of 10 gives
        /// Range(2, 9), which covers rows 2 to 10. An empty sheet counts as last row 1, gives no
        /// rows, and so returns false.
        /// </summary>
        public bool HasReportOptions() => Enumerable.Range(2, Math.Max(0, (myWorksheet.Dimension?.End.Row ?? 1) - 1)).Any(row => JetTags.ValueContainsTag(myWorksheet.Cells[row, 1].Text, JetTags.Option));

        public bool HasUserData() => ContainsTag(JetTags.UserData);

        /// <summary>
        /// The collection is given this wrapper, and a new collection wrapper is created on each
        /// access.
        /// </summary>
        public IJetNamedRangeCollection Names => new ExcelNamedRangeCollectionJetWrapper(myWorksheet.Names, this);

        /// <summary>
        /// address is an A1-style address on this sheet; EPPlus adds the table and the new table is
        /// returned wrapped.
        /// </summary>
        public IJetListObject AddTable(string address, string name) => new ExcelListObjectJetWrapper(myWorksheet.Tables.Add(myWorksheet.Cells[address], name));

        public bool HasTable => myWorksheet.Tables.Count > 0;

        public bool HasLocalPivotTables => myWorksheet.PivotTables.Count > 0;

        /// <summary>
        /// Collapses the row outline so that only levels up to visibleLevel show.
        /// </summary>
        public void CollapseOutline(int visibleLevel)
        {
            if (myWorksheet.Dimension == null)
                return;
            // Sets Hidden on every used row, so it both hides deeper rows and shows rows at or
            // above the level. Example: visibleLevel 1 hides rows at outline level 2 and shows
            // rows at levels 0 and 1.
            for (int row = myWorksheet.Dimension.Start.Row; row <= myWorksheet.Dimension.End.Row; row++)
            {
                ExcelRow excelRow = myWorksheet.Row(row);
                excelRow.Hidden = excelRow.OutlineLevel > visibleLevel;
            }
        }

        public bool ContainsBreakLinksTag() => throw NotSupported(nameof(ContainsBreakLinksTag));

        /// <summary>
        /// True when any formula on the sheet calls one of the functions (by name, any case).
        /// </summary>
        public bool ContainsFormulas(params string[] functionNames)
        {
            if (myWorksheet.Dimension == null)
                return false;
            // Only cells that have a formula are checked. A name matches when it appears followed
            // by an opening parenthesis, ignoring case, so SUM matches =sum(A1).
            return myWorksheet.Cells[myWorksheet.Dimension.Address]
                .Any(c => !string.IsNullOrEmpty(c.Formula) && functionNames.Any(f => c.Formula.IndexOf(f + "(", StringComparison.OrdinalIgnoreCase) >= 0));
        }

        public IEnumerable<IJetChart> GetCharts() => throw NotSupported(nameof(GetCharts));

        public void SaveAsHtml(string path) => throw NotSupported(nameof(SaveAsHtml));

        /// <summary>
        /// Writes the used range as comma-separated text, quoting values that need it.
        /// </summary>
        public void SaveAsCsv(string path) => SaveAsText(path, ",");

        public void SavePivotTableAsCsv(string path) => throw NotSupported(nameof(SavePivotTableAsCsv));

        public void SaveAsTxt(string path) => SaveAsText(path, "\t");

        /// <summary>
        /// Each row of the area from A1 to the used area's last cell becomes one line, so leading
        /// empty rows and columns are kept as empty fields.
        /// </summary>
        private void SaveAsText(string path, string separator)
        {
            var lines = new List<string>();
            if (myWorksheet.Dimension != null)
            {
                for (int row = 1; row <= myWorksheet.Dimension.End.Row; row++)
                {
                    lines.Add(string.Join(separator, Enumerable.Range(1, myWorksheet.Dimension.End.Column).Select(column =>
                    {
                        string text = myWorksheet.Cells[row, column].Text;
                        // A field is quoted when it contains the separator or a quote, and its
                        // inner quotes are doubled: He said "hi" becomes "He said ""hi""". The
                        // output uses cell Text, the formatted display text, not the raw value.
                        return text.Contains(separator) || text.Contains("\"") ? "\"" + text.Replace("\"", "\"\"") + "\"" : text;
                    })));
                }
            }

            // The file is always written, replacing any existing file; it is empty for a sheet
            // with no cells.
            System.IO.File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// Tags A1 with Auto, which marks a sheet the engine produced.
        /// </summary>
        public void MarkAsJetWorksheet(bool? wasValuesTagRemoved = null)
        {
            // The guard keeps Auto from being added a second time when the sheet is already
            // marked.
            if (!ContainsTag(JetTags.Auto))
                AddTag(JetTags.Auto);
        }

        public ReportOptionCollection GetReportOptions() => throw NotSupported(nameof(GetReportOptions));

        public int MaxColumns => ExcelPackage.MaxColumns;

        public int MaxRows => ExcelPackage.MaxRows;

        public PictureCellCollection PictureCells => throw NotSupported(nameof(PictureCells));

        public void DeleteEditWordTemplate() => throw NotSupported(nameof(DeleteEditWordTemplate));

        public void UpdateWordTemplate() => throw NotSupported(nameof(UpdateWordTemplate));

        public object OpenWordTemplate() => throw NotSupported(nameof(OpenWordTemplate));

        public void RestoreManualPageBreaks() => throw NotSupported(nameof(RestoreManualPageBreaks));

        public bool DisplayPageBreaks
        {
            get => throw NotSupported(nameof(DisplayPageBreaks));
            set => throw NotSupported(nameof(DisplayPageBreaks));
        }

        public bool ManualPageBreaksMarked() => throw NotSupported(nameof(ManualPageBreaksMarked));

        public bool IsProtected => myWorksheet.Protection.IsProtected;

        /// <summary>
        /// Sets only the protection flag; no password is set.
        /// </summary>
        public void Protect() => myWorksheet.Protection.IsProtected = true;

        public bool Unprotect()
        {
            // Always reports success.
            myWorksheet.Protection.IsProtected = false;
            return true;
        }

        /// <summary>
        /// VeryHidden is the state that Excel's unhide dialog does not list; Hidden is the ordinary
        /// hidden state.
        /// </summary>
        public void Hide(bool veryHidden) => myWorksheet.Hidden = veryHidden ? eWorkSheetHidden.VeryHidden : eWorkSheetHidden.Hidden;

        public void Show() => myWorksheet.Hidden = eWorkSheetHidden.Visible;

        public bool Visible => myWorksheet.Hidden == eWorkSheetHidden.Visible;

        public bool TryCopyFormulasTo(IJetWorksheet sheet, bool useLocal, bool useFallback) => throw NotSupported(nameof(TryCopyFormulasTo));

        public IJetRange FindFirstError(IJetWorksheet formulaSheet, params string[] functionNames) => throw NotSupported(nameof(FindFirstError));

        public object Evaluate(object formula) => myWorksheet.CalculateUtil(formula.ExtractString());

        public void SaveFormulasTo(IJetWorksheet sheet) => SaveFormulasTo(sheet, false);

        public void SaveFormulasTo(IJetWorksheet sheet, bool useLocal) => throw NotSupported(nameof(SaveFormulasTo));

        public void RemoveDrilldownButton() => throw NotSupported(nameof(RemoveDrilldownButton));

        public void RemoveAutoFilters() => myWorksheet.RemoveAutoFilters();

        /// <summary>
        /// Shows every row and column.
        /// </summary>
        public void AutoUnhide()
        {
            if (myWorksheet.Dimension == null)
                return;
            // Covers only the used area, so rows or columns hidden outside it stay hidden.
            for (int row = myWorksheet.Dimension.Start.Row; row <= myWorksheet.Dimension.End.Row; row++)
                myWorksheet.Row(row).Hidden = false;
            for (int column = myWorksheet.Dimension.Start.Column; column <= myWorksheet.Dimension.End.Column; column++)
                myWorksheet.Column(column).Hidden = false;
        }

        /// <summary>
        /// Hides the rows and columns tagged Hide in column A and row 1.
        /// </summary>
        public void AutoHide()
        {
            if (myWorksheet.Dimension == null)
                return;
            // Only sets Hidden to true: rows and columns without the tag keep their current state,
            // and AutoUnhide is what shows them again.
            for (int row = 2; row <= myWorksheet.Dimension.End.Row; row++)
            {
                if (JetTags.ValueContainsTag(myWorksheet.Cells[row, 1].Text, JetTags.Hide))
                    myWorksheet.Row(row).Hidden = true;
            }
            for (int column = 2; column <= myWorksheet.Dimension.End.Column; column++)
            {
                if (JetTags.ValueContainsTag(myWorksheet.Cells[1, column].Text, JetTags.Hide))
                    myWorksheet.Column(column).Hidden = true;
            }
        }

        public void AutoFit()
        {
            // AutoFitColumns sizes the columns to fit the cells of the used area.
            if (myWorksheet.Dimension != null)
                myWorksheet.Cells[myWorksheet.Dimension.Address].AutoFitColumns();
        }

        /// <summary>
        /// Nothing is released; the EPPlus worksheet belongs to its package.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
