/*
 * Converts an EPPlus workbook from its generated report form back to design mode by removing
 * content tagged in cell A1, in column A or in row 1 of each report sheet. EnterDesignMode drives
 * the whole pass. It flags the workbook with a custom property, clears filters and protection,
 * drops AutoSheet sheets and shows HideSheet ones again, then removes tagged tables, rows, columns
 * and pictures. After that, formulas kept on shadow sheets are copied back onto their report
 * sheets and the shadow sheets are deleted, and finally every row and column on Auto sheets is
 * unhidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PririNor.EPPlus;
using PririNor.Extensions;
using PririNor.Models;
using GartaDex;
using GartaDex.Resources;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Table;

namespace PririNor.Conversion
{
    static class ReportConverter
    {
        /// <summary>
        /// Upper bound on the rows passed to one DeleteRow call; longer runs are deleted in several
        /// calls at the same start row.
        /// </summary>
        private const int MaxRowDeletionBatchSize = 3000;

        public static void EnterDesignMode(ExcelPackage package)
        {
            try
            {
                if (package == null) throw new ArgumentNullException(nameof(package));

                package.Workbook.Properties.SetCustomPropertyValue("Telrirex Reports Design Mode Active", true);
                // Sheets are collected here and deleted after the loop, because deleting from the
                // worksheet collection while enumerating it would invalidate the enumeration.
                var sheetsToRemove = new List<ExcelWorksheet>();
                foreach (var sheet in package.Workbook.Worksheets.Where(sheet => IsReportSheet(sheet)))
                {
                    sheet.RemoveAutoFilters();
                    sheet.Protection.IsProtected = false;

                    // A1 holds the sheet-level tags: AutoSheet marks a sheet that is removed
                    // outright, and HideSheet marks a hidden sheet that is shown again.
                    var cellA1 = sheet.Cells[1, 1].Text;
                    if (TelrirexTags.ValueContainsTag(cellA1, "AutoSheet"))
                        sheetsToRemove.Add(sheet);
                    if (sheet.Hidden == eWorkSheetHidden.Hidden && TelrirexTags.ValueContainsTag(cellA1, "HideSheet"))
                        sheet.Hidden = eWorkSheetHidden.Visible;
                }

                foreach (var sheet in sheetsToRemove)
                    package.Workbook.Worksheets.Delete(sheet);

                // Tables go first because DeleteAutoTables finds them through the tag in column A
                // of the row below each table's header, and DeleteAutoRows would delete that row.
                foreach (var sheet in package.Workbook.Worksheets.Where(sheet => IsReportSheet(sheet)))
                {
                    DeleteAutoTables(sheet);
                    DeleteAutoRows(sheet);
                    DeleteAutoColumns(sheet);
                    DeleteAutoPictures(sheet);
                }

                // Runs only after tagged rows and columns are gone, so shadow formulas are written
                // by address onto the already reduced report sheets.
                RestoreFormulaSheets(package);
                UnhideRowsAndColumns(package);
            }
            catch (Exception ex)
            {
                // Every failure, including the null argument check, reaches the caller as a
                // BelroTiaException carrying the original message.
                throw new BelroTiaException(string.Format(StringResources.ReportModePublishErrorMessage, ex.Message));
            }
        }

        /// <summary>
        /// Covers every sheet whose A1 carries the Auto tag, including FormulasOnly sheets that
        /// IsReportSheet skips, and walks each sheet's used range.
        /// </summary>
        private static void UnhideRowsAndColumns(ExcelPackage package)
        {
            foreach (var sheet in package.Workbook.Worksheets.Where(sheet => TelrirexTags.ValueContainsTag(sheet.Cells[1, 1].Text, "Auto")))
            {
                for (int row = sheet.Dimension.Start.Row; row <= sheet.Dimension.End.Row; row++)
                    sheet.Row(row).Hidden = false;
                for (int col = sheet.Dimension.Start.Column; col <= sheet.Dimension.End.Column; col++)
                    sheet.Column(col).Hidden = false;
            }
        }

        /// <summary>
        /// Does nothing unless some sheet's A1 carries the Formulas tag.
        /// </summary>
        private static void RestoreFormulaSheets(ExcelPackage package)
        {
            var formulaSheetsToRemove = new List<string>();

            // Check if StoredViewer is present and throw not supported exception if it contains user data
            if (package.Workbook.Worksheets.Any(sheet => TelrirexTags.ValueContainsTag(sheet.Cells[1, 1].Text, "Formulas")))
            {
                foreach (var sheet in package.Workbook.Worksheets.Where(sheet => IsReportSheet(sheet)))
                {
                    // User data tags on any report sheet abort the whole conversion;
                    // EnterDesignMode then rewraps this exception.
                    if (sheet.HasUserDataTags())
                        throw new NimbusNotSupportedException(
                           string.Format(StringResources.NimbusStoredViewerDataNotSupportedMessageV1, "Telrirex Hub"),
                           NimbusNotSupportedException.ErrorCode.NimbusStoredViewerDataNotSupported,
                           null);

                    // The Formulas tag holds worksheet names. With two values the shadow sheet is
                    // the first, with three it is the second, and any other count leaves the sheet
                    // untouched.
                    var tags = TelrirexTags.GetTagValues(sheet.Cells[1, 1].Text, "Formulas");
                    string worksheetName = null;
                    if (tags.Length == 2)
                        worksheetName = tags[0];
                    else if (tags.Length == 3)
                        worksheetName = tags[1];

                    if (!string.IsNullOrEmpty(worksheetName))
                    {
                        RestoreFormulasFromShadowSheet(package, sheet, worksheetName);
                        // Every name in the tag is queued for deletion, not just the shadow sheet;
                        // deletion waits until the loop ends because the loop enumerates the
                        // worksheet collection.
                        formulaSheetsToRemove.AddRange(tags);
                    }
                }
            }

            foreach (var worksheetName in formulaSheetsToRemove)
                package.Workbook.Worksheets.Delete(worksheetName);
        }

        /// <summary>
        /// A1 must carry Auto and must not carry FormulasOnly, so shadow formula sheets are
        /// excluded.
        /// </summary>
        private static bool IsReportSheet(ExcelWorksheet sheet)
        {
            var value = sheet.Cells[1, 1].Text;
            return TelrirexTags.ValueContainsTag(value, "Auto") && !TelrirexTags.ValueContainsTag(value, "FormulasOnly");
        }

        /// <summary>
        /// Copies each shadow cell whose text starts with = into the report cell at the same row
        /// and column.
        /// </summary>
        private static void RestoreFormulasFromShadowSheet(ExcelPackage package, ExcelWorksheet reportSheet, string shadowSheetName)
        {
            var formulaSheet = package.Workbook.Worksheets[shadowSheetName];
            // The FormulasOnly tag is taken off A1 during the copy and put back afterwards, so
            // A1's own text is judged without the tag.
            formulaSheet.Cells[1, 1].Value = TelrirexTags.RemoveTag(formulaSheet.Cells[1, 1].Text, "FormulasOnly");
            foreach (var cell in formulaSheet.Cells)
            {
                var formula = cell.Text;
                if (!string.IsNullOrEmpty(formula) && formula.StartsWith("="))
                    EPPlusUtility.SetFormulaUtility(reportSheet.Cells[cell.Start.Row, cell.Start.Column], formula, false);
            }
            formulaSheet.Cells[1, 1].Value = TelrirexTags.AddTag(formulaSheet.Cells[1, 1].Text, "FormulasOnly", false);
            reportSheet.Cells[1, 1].Value = TelrirexTags.RemoveTag(reportSheet.Cells[1, 1].Text, "Formulas");
        }

        private static void DeleteAutoTables(ExcelWorksheet sheet)
        {
            // ToList takes a snapshot of the matches before deleting, since the table collection
            // changes inside the loop.
            foreach (var table in sheet.Tables.Where(table => TelrirexTags.ValueContainsTag(sheet.Cells[table.Address.Start.Row + 1, 1].Text, "AutoTable")).ToList())
                sheet.Tables.Delete(table, false);
        }

        /// <summary>
        /// Finds runs of consecutive rows, from row 2 down, whose column A carries Auto or
        /// AutoTable, and deletes each run as one block. Example: rows 5 to 7 are tagged and row 8
        /// is not. At row 8, endRow becomes 7, three rows are deleted at row 5, maxRow drops by 3,
        /// and scanning resumes at row 6. The old row 8, now row 5, is already known to be
        /// untagged.
        /// </summary>
        private static void DeleteAutoRows(ExcelWorksheet sheet)
        {
            var currentRow = 2;
            var startRow = 0;
            var endRow = 0;
            var maxRow = sheet.Dimension.End.Row;
            while (currentRow <= maxRow)
            {
                var cellA = sheet.Cells[currentRow, 1];
                var isAutoRow = TelrirexTags.ValueContainsTag(cellA.Text, "Auto") || TelrirexTags.ValueContainsTag(cellA.Text, "AutoTable");
                if (isAutoRow && startRow == 0)
                    startRow = currentRow;
                if (startRow != 0)
                {
                    // A run ends at the first untagged row, or at maxRow when that row is tagged,
                    // in which case that row is included.
                    if (!isAutoRow || currentRow >= maxRow)
                        endRow = isAutoRow ? currentRow : currentRow - 1;
                }
                if (startRow != 0 && endRow != 0)
                {
                    var totalDeleteRows = endRow - startRow + 1;
                    int remainingRows = totalDeleteRows;
                    // Rows shift up after each delete, so every batch starts at startRow; a run of
                    // 7000 rows is deleted as 3000, 3000 and 1000.
                    while (remainingRows > 0)
                    {
                        if (remainingRows > MaxRowDeletionBatchSize)
                        {
                            sheet.DeleteRow(startRow, MaxRowDeletionBatchSize);
                            remainingRows -= MaxRowDeletionBatchSize;
                        }
                        else
                        {
                            sheet.DeleteRow(startRow, remainingRows);
                            remainingRows = 0;
                        }
                    }
                    // maxRow shrinks with the sheet so the scan stops at the new last row.
                    maxRow -= totalDeleteRows;
                    currentRow = startRow;
                    startRow = endRow = 0;
                }
                currentRow++;
            }
        }

        /// <summary>
        /// Uses the same run detection as DeleteAutoRows, but across row 1 from column B rightwards
        /// and without batching; column A is skipped.
        /// </summary>
        private static void DeleteAutoColumns(ExcelWorksheet sheet)
        {
            var startCol = 0;
            var endCol = 0;
            var maxCols = sheet.Dimension.End.Column;
            for (var currentCol = 2; currentCol <= maxCols; currentCol++)
            {
                var cellA1 = sheet.Cells[1, currentCol];
                var isAutoCol = TelrirexTags.ValueContainsTag(cellA1.Text, "Auto") || TelrirexTags.ValueContainsTag(cellA1.Text, "AutoTable");
                if (isAutoCol && startCol == 0)
                    startCol = currentCol;
                if (startCol != 0)
                {
                    if (!isAutoCol || currentCol >= maxCols)
                        endCol = isAutoCol ? currentCol : currentCol - 1;
                }
                if (startCol != 0 && endCol != 0)
                {
                    var numberOfColsToDelete = endCol - startCol + 1;
                    sheet.DeleteColumn(startCol, numberOfColsToDelete);
                    maxCols -= numberOfColsToDelete;
                    // The loop's increment then moves to startCol + 1. This skips the column that
                    // shifted into startCol, which is either the untagged column that ended the
                    // run or lies past the new last column.
                    currentCol = startCol;
                    startCol = endCol = 0;
                }
            }
        }

        private static void DeleteAutoPictures(ExcelWorksheet sheet)
        {
            // Only pictures whose name matches AutoPicture through TelrirexTags.AreEqual are
            // removed; other drawing types are kept.
            foreach (var excelDrawing in sheet.Drawings.Where(drawing => drawing is ExcelPicture && TelrirexTags.AreEqual(drawing.Name, "AutoPicture")).ToList())
                sheet.Drawings.Remove(excelDrawing);
        }
    }
}
