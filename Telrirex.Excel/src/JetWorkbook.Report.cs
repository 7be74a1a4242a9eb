using Telrirex.Excel.Shared.Enums;
using Telrirex.Excel.Shared.Interfaces;
using Telrirex.Functions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrirex.Excel
{
    using Excel = Microsoft.Office.Interop.Excel;
    using MsoCore = Microsoft.Office.Core;

    /// <summary>
    /// What the Excel add-in (Telrirex) does to a whole report when it runs it or goes back to design:
    /// each member applies the sheet-level step to every report sheet.
    /// </summary>
    internal partial class JetWorkbook
    {
        private const string ReportIdProperty = "JetReportId";
        private const string FunctionLiteralsProperty = "JetFunctionLiterals";

        /// <summary>
        /// The file the workbook was last saved to.
        /// </summary>
        public string SavedPath => Workbook.FullName;

        /// <summary>
        /// A workbook that was never saved has no folder.
        /// </summary>
        public bool SavedToDisk => !string.IsNullOrEmpty(Workbook.Path);

        /// <summary>
        /// Saves in the given format; with overwriteExisting Excel does not ask before it replaces the file.
        /// </summary>
        public void SaveAs(string path, JetWorkbookFileFormats format, bool overwriteExisting)
        {
            Excel.XlFileFormat fileFormat = format == JetWorkbookFileFormats.Csv || format == JetWorkbookFileFormats.CsvFirstSheet ? Excel.XlFileFormat.xlCSV
                : format == JetWorkbookFileFormats.Txt || format == JetWorkbookFileFormats.TxtFirstSheet ? Excel.XlFileFormat.xlCurrentPlatformText
                : format == JetWorkbookFileFormats.Html || format == JetWorkbookFileFormats.HtmlBySheet ? Excel.XlFileFormat.xlHtml
                : Excel.XlFileFormat.xlOpenXMLWorkbook;
            bool alerts = Workbook.Application.DisplayAlerts;
            Workbook.Application.DisplayAlerts = !overwriteExisting && alerts;
            try
            {
                Workbook.SaveAs(path, fileFormat);
            }
            finally
            {
                Workbook.Application.DisplayAlerts = alerts;
            }
        }

        public Excel2007FileFormat FileFormat => (Excel2007FileFormat)(int)Workbook.FileFormat;

        /// <summary>
        /// The report's id on the service; a new id is stored the first time it is asked for.
        /// </summary>
        public Guid? ReportId
        {
            get
            {
                string value = GetDocumentProperty(ReportIdProperty);
                if (Guid.TryParse(value, out Guid id))
                {
                    return id;
                }
                id = Guid.NewGuid();
                SetDocumentProperty(ReportIdProperty, id.ToString());
                return id;
            }
        }

        public bool HasFormulaSheets
        {
            get
            {
                using (var sheets = Worksheets)
                using (var reportSheets = ReportSheets)
                {
                    return reportSheets.Count < sheets.Count;
                }
            }
        }

        public bool HasWordTemplate => ForAnyReportSheet(sheet =>
        {
            var template = ((JetWorksheet)sheet).OpenWordTemplate();
            (template as IDisposable)?.Dispose();
            return template != null;
        });

        public bool HasLocalPivotTables => ForAnyReportSheet(sheet => sheet.HasLocalPivotTables);

        public bool AutoFiltersExist => ForAnyReportSheet(sheet => sheet.AutoFiltersExist);

        public JetWorksheetCollection UserDataSheets => new JetWorksheetCollection(Workbook.Worksheets, sheet => sheet.HasUserData());

        public bool HasUserData() => ForAnyReportSheet(sheet => sheet.HasUserData());

        public bool ContainsTag(string tag) => ForAnyReportSheet(sheet => sheet.ContainsTag(tag));

        public bool ContainsBreakLinksTag() => ForAnyReportSheet(sheet => sheet.ContainsBreakLinksTag());

        public void Calculate() => Workbook.Application.Calculate();

        public void AutoFit() => ForEachReportSheet(sheet => sheet.AutoFit());

        public void AutoHide() => ForEachReportSheet(sheet => sheet.AutoHide());

        public void AutoUnhide() => ForEachReportSheet(sheet => sheet.AutoUnhide());

        public void CollapseOutline() => ForEachReportSheet(sheet => sheet.CollapseOutline(1));

        public void DeleteAutoHidden() => ForEachReportSheet(sheet => sheet.DeleteAutoHidden());

        public void DeleteReservedRange() => ForEachReportSheet(sheet => sheet.DeleteReservedRange());

        public void RemoveAutoFilters() => ForEachReportSheet(sheet => sheet.RemoveAutoFilters());

        public void RemoveDrilldownButtons() => ForEachReportSheet(sheet => sheet.RemoveDrilldownButton());

        public void UpdatePivotTables(bool throwException = true, bool supportsCubes = false) => ForEachReportSheet(sheet => sheet.UpdatePivotTables(throwException, supportsCubes));

        /// <summary>
        /// The rows, columns and pictures that a run added (tagged Auto).
        /// </summary>
        public void DeleteAuto()
        {
            ForEachReportSheet(sheet =>
            {
                sheet.DeleteAutoRows();
                sheet.DeleteAutoColumns();
                sheet.DeleteAutoPictures();
            });
        }

        /// <summary>
        /// Shows the report sheets that a run hid.
        /// </summary>
        public void UnhideSheets() => ForEachReportSheet(sheet => ((JetWorksheet)sheet).Worksheet.Visible = Excel.XlSheetVisibility.xlSheetVisible);

        /// <summary>
        /// Protects every report sheet and, with structure, the workbook's sheet list too.
        /// </summary>
        public void Lock(bool structure)
        {
            ForEachReportSheet(sheet => sheet.Protect());
            if (structure)
            {
                Workbook.Protect(null, true);
            }
        }

        public void Unlock()
        {
            Workbook.Unprotect();
            ForEachReportSheet(sheet => sheet.Unprotect());
        }

        public void DeleteSheets(string[] sheetNames)
        {
            using (var sheets = Worksheets)
            {
                foreach (var name in sheetNames.Where(sheets.Contains))
                {
                    sheets[name].Delete();
                }
            }
        }

        /// <summary>
        /// An Excel table over cells with one of the functions cannot grow when the report replicates.
        /// </summary>
        public bool HasInvalidTables(IEnumerable<string> functionNames) => InvalidTables(functionNames).Any();

        public void RemoveInvalidTables(IEnumerable<string> functionNames)
        {
            foreach (var table in InvalidTables(functionNames).ToList())
            {
                table.Unlist();
            }
        }

        private IEnumerable<Excel.ListObject> InvalidTables(IEnumerable<string> functionNames)
        {
            var starts = functionNames.Select(name => "=" + name + "(").ToArray();
            using (var sheets = ReportSheets)
            {
                foreach (JetWorksheet sheet in sheets)
                {
                    foreach (Excel.ListObject table in sheet.Worksheet.ListObjects)
                    {
                        using (var range = new JetRange(table.Range))
                        {
                            if (range.FastFindStartsWith(SearchDirection.AcrossRows, starts).Any())
                            {
                                yield return table;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Puts the drilldown picture (Drilldown.png beside the add-in) at the right edge of a cell
        /// whose formula holds one of the functions; any earlier button goes first.
        /// </summary>
        public void ShowDrilldownButton(IJetRange cell, string formula)
        {
            RemoveDrilldownButtons();
            string image = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Drilldown.png");
            if (cell == null || string.IsNullOrEmpty(formula) || !JetFunction.FunctionNames.Any(name => formula.IndexOf(name + "(", StringComparison.OrdinalIgnoreCase) >= 0) || !System.IO.File.Exists(image))
            {
                return;
            }
            using (var sheet = (JetWorksheet)cell.Parent)
            {
                Excel.Range range = sheet.Worksheet.get_Range(cell.GetAddress());
                var shape = sheet.Worksheet.Shapes.AddPicture(image, MsoCore.MsoTriState.msoFalse, MsoCore.MsoTriState.msoTrue, (float)(range.Left + range.Width), (float)range.Top, 16, 16);
                shape.Name = "Drilldown";
            }
        }

        /// <summary>
        /// Keeps the separators the formulas were written with, so that another language's Excel can read them.
        /// </summary>
        public void SetFunctionLiteralsProperty(FunctionLiterals literals, int functionLanguageCode, int lcid)
        {
            SetDocumentProperty(FunctionLiteralsProperty, string.Join("|", functionLanguageCode, lcid, literals.ListSeparatorLocal, literals.RowSeparatorLocal, literals.ColumnSeparatorLocal, literals.LeftBraceLocal));
        }

        /// <summary>
        /// The names of the pivot tables fed by a cube.
        /// </summary>
        public IEnumerable<string> GetOlapPivotTableNames()
        {
            var names = new List<string>();
            using (var sheets = Worksheets)
            {
                foreach (JetWorksheet sheet in sheets)
                {
                    names.AddRange(((Excel.PivotTables)sheet.Worksheet.PivotTables()).Cast<Excel.PivotTable>().Where(p => p.PivotCache().OLAP).Select(p => p.Name));
                }
            }
            return names;
        }

        /// <summary>
        /// Points the named workbook connection at another cube.
        /// </summary>
        public void ChangeWorkbookConnection(string connectionName, OlapConnectionInfo connection)
        {
            Excel.WorkbookConnection existing = Workbook.Connections.Cast<Excel.WorkbookConnection>().FirstOrDefault(c => c.Name == connectionName)
                ?? throw new InvalidOperationException("The workbook has no connection named " + connectionName + ".");
            existing.OLEDBConnection.Connection = connection.ConnectionString;
            existing.OLEDBConnection.CommandText = connection.CubeName;
            existing.Description = connection.Description;
        }

        /// <summary>
        /// The cube connections named after a data source take its current connection string and ODC file.
        /// </summary>
        public void UpdateWorkbookConnections(OlapConnectionInfo connection, string odcFilePath)
        {
            foreach (Excel.WorkbookConnection existing in Workbook.Connections.Cast<Excel.WorkbookConnection>().Where(c => IsOlapConnection(c) && c.Name == connection.Name))
            {
                existing.OLEDBConnection.Connection = connection.ConnectionString;
                existing.OLEDBConnection.SourceConnectionFile = odcFilePath;
            }
        }

        private bool ForAnyReportSheet(Func<IJetWorksheet, bool> test)
        {
            using (var sheets = ReportSheets)
            {
                return sheets.Any(test);
            }
        }

        private void ForEachReportSheet(Action<IJetWorksheet> action)
        {
            using (var sheets = ReportSheets)
            {
                foreach (var sheet in sheets)
                {
                    action(sheet);
                }
            }
        }

        private string GetDocumentProperty(string name)
        {
            var properties = (MsoCore.DocumentProperties)Workbook.CustomDocumentProperties;
            return properties.Cast<MsoCore.DocumentProperty>().FirstOrDefault(p => p.Name == name)?.Value?.ToString();
        }

        private void SetDocumentProperty(string name, string value)
        {
            var properties = (MsoCore.DocumentProperties)Workbook.CustomDocumentProperties;
            var property = properties.Cast<MsoCore.DocumentProperty>().FirstOrDefault(p => p.Name == name);
            if (property == null)
            {
                properties.Add(name, false, MsoCore.MsoDocProperties.msoPropertyTypeString, value);
            }
            else
            {
                property.Value = value;
            }
        }
    }
}
