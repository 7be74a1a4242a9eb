/*
 * Wraps one Excel workbook and gives the add-in a filtered, one-based view of its worksheets.
 * Report sheets are worked out on each request by reading every sheet's Formulas tag in A1 and
 * leaving out each sheet named there. The design-mode flag is a Boolean custom document property.
 * JetWorksheetCollection holds no list of its own: each Count, indexer or enumeration lists
 * Excel's sheets again and wraps each worksheet anew. Dispose releases the COM workbook once and
 * logs any failure instead of throwing.
 */
using Telrirex.Excel.Shared.Enums;
using Telrirex.Excel.Shared.Interfaces;
using GartaDex;
using GartaDex.Resources;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Telrirex.Excel
{
    using Excel = Microsoft.Office.Interop.Excel;
    using MsoCore = Microsoft.Office.Core;

    /// <summary>
    /// Owns the wrapped Excel.Workbook and releases it on Dispose. A report sheet names its
    /// formula sheets in the values of its Formulas tag: design, report, then local.
    /// </summary>
    internal partial class JetWorkbook : IJetWorkbook
    {
        private const string DesignModeProperty = "JetDesignMode";

        /// <summary>
        /// The other JetWorkbook part files and JetWorksheet reach Excel through this object;
        /// Dispose releases it.
        /// </summary>
        internal Excel.Workbook Workbook { get; private set; }

        /// <summary>
        /// Makes a second Dispose call do nothing.
        /// </summary>
        private bool Disposed { get; set; }

        public JetWorkbook(Excel.Workbook workbook)
        {
            Workbook = workbook ?? throw new ArgumentNullException(nameof(workbook));
        }

        public string Name => Workbook.Name;

        public string FullName => Workbook.FullName;

        public bool IsProtected => Workbook.ProtectStructure;

        public bool Saved
        {
            get => Workbook.Saved;
            set => Workbook.Saved = value;
        }

        /// <summary>
        /// The filter accepts every worksheet, but chart sheets are still left out, because the
        /// collection keeps only Excel.Worksheet items.
        /// </summary>
        public JetWorksheetCollection Worksheets => new JetWorksheetCollection(Workbook.Worksheets, sheet => true);

        IJetWorksheetCollection IJetWorkbook.Worksheets => Worksheets;

        /// <summary>
        /// The sheets that are no other sheet's formula sheet.
        /// </summary>
        public JetWorksheetCollection ReportSheets
        {
            get
            {
                // Matching ignores case, so a Formulas tag value of "design" also excludes a sheet
                // named "Design".
                var formulaSheets = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                using (var sheets = Worksheets)
                {
                    foreach (JetWorksheet sheet in sheets)
                    {
                        // Example: if sheet Sales has Formulas values "SalesD", "SalesR" and
                        // "SalesL", those three sheets drop out and Sales stays, unless another
                        // sheet names it in turn.
                        formulaSheets.UnionWith(sheet.GetTagValues(TagResources.Formulas));
                    }
                }
                // The set is fixed when this getter runs, so tags that change later do not affect
                // a collection that was already returned.
                return new JetWorksheetCollection(Workbook.Worksheets, sheet => !formulaSheets.Contains(sheet.Name));
            }
        }

        IJetWorksheetCollection IJetWorkbook.ReportSheets => ReportSheets;

        public JetNamedRangeCollection Names => new JetNamedRangeCollection(Workbook.Names);

        IJetNamedRangeCollection IJetWorkbook.Names => Names;

        /// <summary>
        /// A chart sheet fails the type test and gives null. Each call makes a new wrapper, which
        /// belongs to the caller.
        /// </summary>
        public JetWorksheet ActiveWorksheet => Workbook.ActiveSheet is Excel.Worksheet sheet ? new JetWorksheet(sheet) : null;

        /// <summary>
        /// Kept in the workbook's custom document properties; a workbook without one is in
        /// design mode.
        /// </summary>
        public bool InDesignMode
        {
            get
            {
                var properties = (MsoCore.DocumentProperties)Workbook.CustomDocumentProperties;
                var property = properties.Cast<MsoCore.DocumentProperty>().FirstOrDefault(p => p.Name == DesignModeProperty);
                // A missing property counts as design mode, so a workbook this add-in has never
                // marked opens in design.
                return property == null || Convert.ToBoolean(property.Value);
            }
            set
            {
                var properties = (MsoCore.DocumentProperties)Workbook.CustomDocumentProperties;
                var property = properties.Cast<MsoCore.DocumentProperty>().FirstOrDefault(p => p.Name == DesignModeProperty);
                if (property == null)
                {
                    // The property is created with the Boolean type and without a link to content.
                    // After that it is only overwritten.
                    properties.Add(DesignModeProperty, false, MsoCore.MsoDocProperties.msoPropertyTypeBoolean, value);
                }
                else
                {
                    property.Value = value;
                }
            }
        }

        /// <summary>
        /// Design falls back to the report formula sheet when there is no design one.
        /// </summary>
        public IJetWorksheet GetFormulaSheet(IJetWorksheet sheet, FormulaSheetType sheetType)
        {
            // A sheet without a Formulas tag is treated as having no values, so every lookup below
            // finds no name.
            string[] names = sheet.GetTagValues(TagResources.Formulas) ?? new string[0];
            // Design maps to position 0 and Report to 1; any other type maps to 2.
            int index = sheetType == FormulaSheetType.Design ? 0 : sheetType == FormulaSheetType.Report ? 1 : 2;
            // Example: with values ["D", "R"], Local gives index 2, which is past the end, so the
            // name is null and the method returns null.
            string name = index < names.Length ? names[index] : null;

            using (var sheets = Worksheets)
            {
                if (!string.IsNullOrEmpty(name) && sheets.Contains(name))
                {
                    // The returned wrapper belongs to the caller.
                    return sheets[name];
                }
            }

            // The fallback runs only for Design and asks for Report, which never recurses, so the
            // search goes at most one step deep. An empty design value or a deleted design sheet
            // also leads to the report sheet.
            return sheetType == FormulaSheetType.Design ? GetFormulaSheet(sheet, FormulaSheetType.Report) : null;
        }

        /// <summary>
        /// The first sheet with a row tagged Option in column A (by its value, text or formula result).
        /// </summary>
        public IJetWorksheet GetReportOptionsSheet()
        {
            // Only report sheets are searched, in workbook order. Formula sheets are never
            // returned.
            using (var sheets = ReportSheets)
            {
                foreach (JetWorksheet sheet in sheets)
                {
                    // Tags are mostly plain text, which FastFindContains (formulas only) does not see.
                    using (var options = sheet.GetReportOptions())
                    {
                        if (options.Count > 0)
                        {
                            // The options collection is disposed before the sheet is returned.
                            return sheet;
                        }
                    }
                }
            }

            return null;
        }

        public IEnumerable<string> GetSlicerNames(string pivotTableName = null) => Enumerable.Empty<string>();

        public bool WasValuesTagRemoved()
        {
            using (var sheets = Worksheets)
            {
                // Stops at the first sheet whose JetWorksheet custom property holds the text
                // "True". Any other value, or no property, counts as false.
                return sheets.Cast<JetWorksheet>().Any(sheet => sheet.WasValuesTagRemoved);
            }
        }

        public void Activate() => Workbook.Activate();

        /// <summary>
        /// Closes without saving.
        /// </summary>
        public void Close() => Workbook.Close(false);

        public void Save() => Workbook.Save();

        public void SaveAs(string path) => Workbook.SaveAs(path);

        public void SaveCopyAs(string path) => Workbook.SaveCopyAs(path);

        public void SetPivotTableMaxDrillthroughLimit(IDictionary<string, int> limits)
        {
            using (var sheets = Worksheets)
            {
                foreach (JetWorksheet sheet in sheets)
                {
                    foreach (Excel.PivotTable pivotTable in (Excel.PivotTables)sheet.Worksheet.PivotTables())
                    {
                        var cache = pivotTable.PivotCache();
                        // Only cube-fed caches take a limit, and only when the dictionary has an
                        // entry under the pivot table's name. All other pivot tables keep their
                        // setting.
                        if (cache.OLAP && limits.TryGetValue(pivotTable.Name, out int limit))
                        {
                            cache.MaxDrillthroughRecords = limit;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Links to the add-in's own files (*.xlam) that the workbook's formulas keep.
        /// </summary>
        public IEnumerable<string> GetJetXlamLinks()
        {
            // If LinkSources returns something that is not enumerable, the cast gives null and the
            // caller gets an empty list. The suffix test ignores case.
            return (Workbook.LinkSources(1) as IEnumerable)?.Cast<object>().Select(Convert.ToString)
                .Where(link => link.EndsWith(".xlam", StringComparison.OrdinalIgnoreCase)).ToList() ?? new List<string>();
        }

        /// <summary>
        /// Uses the same link type argument as GetJetXlamLinks, so any link that method lists can
        /// be passed here.
        /// </summary>
        public void BreakLink(string link) => Workbook.BreakLink(link, 1);

        public void Dispose()
        {
            if (!Disposed)
            {
                try
                {
                    // A failed release is logged and not rethrown. Disposed is still set below, so
                    // the release is never tried again.
                    Marshal.ReleaseComObject(Workbook);
                }
                catch (Exception e)
                {
                    JetLogger.Instance.Log(e);
                }

                Disposed = true;
            }
        }
    }

    /// <summary>
    /// The workbook's worksheets that pass the filter, in workbook order.
    /// </summary>
    internal class JetWorksheetCollection : IJetWorksheetCollection
    {
        /// <summary>
        /// Not owned by the collection: Dispose leaves both this object and the wrappers it handed
        /// out alone.
        /// </summary>
        private readonly Excel.Sheets mySheets;
        private readonly Func<JetWorksheet, bool> myFilter;

        public JetWorksheetCollection(Excel.Sheets sheets, Func<JetWorksheet, bool> filter)
        {
            mySheets = sheets;
            myFilter = filter;
        }

        /// <summary>
        /// Rebuilt on every access. The filter sees a fresh wrapper and decides on it, and chart
        /// sheets never reach the filter.
        /// </summary>
        private List<JetWorksheet> List => mySheets.OfType<Excel.Worksheet>().Select(s => new JetWorksheet(s)).Where(myFilter).ToList();

        /// <summary>
        /// One-based, as in Excel, but counted over the filtered list. With a filter, this[2] is
        /// the second sheet that passes, not Excel's second sheet.
        /// </summary>
        public IJetWorksheet this[int index] => List[index - 1];

        /// <summary>
        /// A missing name throws rather than returning null, which is why GetFormulaSheet and
        /// DeleteSheets call Contains first.
        /// </summary>
        public IJetWorksheet this[string name] => List.FirstOrDefault(s => s.Name.IsEquivalentTo(name)) ?? throw new IndexOutOfRangeException();

        public int Count => List.Count;

        public bool Contains(string sheetName) => List.Any(s => s.Name.IsEquivalentTo(sheetName));

        /// <summary>
        /// mySheets[1] is the first sheet of the whole collection, chart sheets included, whatever
        /// the filter passes.
        /// </summary>
        public IJetWorksheet AddToFront(bool hidden = false) => Add(mySheets[1], false, hidden);

        public IJetWorksheet Add(IJetWorksheet after = null, bool hidden = false)
        {
            // With no anchor, the new sheet goes after the last sheet of the whole workbook, not
            // after the last filtered one.
            return Add((after as JetWorksheet)?.Worksheet ?? mySheets[mySheets.Count], true, hidden);
        }

        public IJetWorksheet Add(bool hidden) => Add(null, hidden);

        private JetWorksheet Add(object anchor, bool after, bool hidden)
        {
            // Excel takes either Before or After, so one argument is always null. The anchor fills
            // Before when after is false and After when it is true.
            var sheet = new JetWorksheet((Excel.Worksheet)mySheets.Add(after ? null : anchor, after ? anchor : null));
            if (hidden)
            {
                // Plain hidden, not very hidden, so a user can still unhide the sheet from Excel.
                sheet.Hide(false);
            }
            return sheet;
        }

        /// <summary>
        /// Each enumeration builds a new list of new wrappers. The caller disposes any it keeps.
        /// </summary>
        public IEnumerator<IJetWorksheet> GetEnumerator() => List.Cast<IJetWorksheet>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }
    }
}
