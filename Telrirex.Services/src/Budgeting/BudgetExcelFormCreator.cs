/*
 * Builds and refreshes a protected Excel budget-entry workbook for one form assignment. Create and
 * Update both run the same sequence: WriteFormStructure lays out labels and returns the entry
 * region, and the later steps place totals, tags, value ids and styling relative to that region.
 * Every label and formula goes to two sheets, a visible form sheet and a formulas sheet whose
 * entry cells instead hold the dimension ids of each budget value. Update locates both sheets
 * again through the tags written into cell A1.
 */
using Telrirex.Services.Shared;
using BelviDor.Database.Entities;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Services.Shared.Models.Budgeting;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Telrirex.Services.Budgeting
{
    internal static class BudgetExcelFormCreator
    {
        #region Public Methods
        /// <summary>
        /// The formulas sheet gets a fresh GUID as its name so it cannot clash with the
        /// caption-named form sheet.
        /// </summary>
        public static byte[] Create(BudgetFormAssignment assignment, CultureInfo clientCulture, CaptionDictionary<BudgetFormCaptionKey> captions)
        {
            using (var package = new ExcelPackage())
            {
                var formSheet       = package.Workbook.Worksheets.Add(captions[BudgetFormCaptionKey.DataEntry]);
                var formulasSheet   = package.Workbook.Worksheets.Add(Guid.NewGuid().ToString());
                var form            = assignment.Form.ToModel(true);
                var info            = new BudgetFormInformation(assignment, form, clientCulture, captions);
                var sheets          = new ExcelWorksheet[] { formSheet, formulasSheet };
                var entryRegion     = WriteFormStructure(sheets, info);

                // The entry region returned above is what positions all later writes, so structure
                // must be written first.
                WriteTotalingFunctions(sheets, info.Allocation != 0, entryRegion);
                WriteJetTags(formSheet, formulasSheet, assignment.Id, entryRegion);
                WriteValueIds(formulasSheet, assignment, form, entryRegion);
                AddFormSheetStyling(formSheet, info.Allocation != decimal.Zero, entryRegion, true);

                // VeryHidden keeps the id sheet out of the Excel unhide dialog, so it can only be
                // shown through code.
                formulasSheet.Hidden = eWorkSheetHidden.VeryHidden;

                return GetFormBytes(package);
            }
        }

        /// <summary>
        /// Rewrites an existing workbook in place, finding the two sheets by the BudgetForm and
        /// BudgetAssignment tags that WriteJetTags left in their A1 cells. If either is missing,
        /// the input bytes come back unchanged.
        /// </summary>
        public static byte[] Update(byte[] formBytes, BudgetFormAssignment assignment, CultureInfo clientCulture, CaptionDictionary<BudgetFormCaptionKey> captions)
        {
            using (var package = new ExcelPackage(new MemoryStream(formBytes)))
            {
                var formSheet       = package.Workbook.Worksheets.FirstOrDefault(ws => JetTags.ValueContainsTag((ws.Cells[1, 1].Value?.ToString() ?? string.Empty), "BudgetForm"));
                var formulasSheet   = package.Workbook.Worksheets.FirstOrDefault(ws => JetTags.ValueContainsTag((ws.Cells[1, 1].Value?.ToString() ?? string.Empty), "BudgetAssignment"));

                if (formSheet == null || formulasSheet == null)
                    return formBytes;

                var form            = assignment.Form.ToModel(true);
                var info            = new BudgetFormInformation(assignment, form, clientCulture, captions);
                var sheets          = new ExcelWorksheet[] { formSheet, formulasSheet };

                // Rows are shifted before the structure is rewritten so the new labels land on the
                // adjusted layout rather than overlapping old content.
                WriteAllocationRows(sheets, info.Allocation != 0);

                var entryRegion     = WriteFormStructure(sheets, info);

                WriteTotalingFunctions(sheets, info.Allocation != 0, entryRegion);
                WriteJetTags(formSheet, formulasSheet, assignment.Id, entryRegion);
                WriteValueIds(formulasSheet, assignment, form, entryRegion);
                // Autofit is off here, so column widths stay as they were in the existing file.
                AddFormSheetStyling(formSheet, info.Allocation != decimal.Zero, entryRegion, false);

                return GetFormBytes(package);
            }
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Writes the same labels to every sheet so both sheets share one cell layout and the id
        /// sheet lines up cell for cell with the form. Each account and column-dimension
        /// combination takes its own row, placed at the layout position with the same index.
        /// </summary>
        private static ExcelAddress WriteFormStructure(IEnumerable<ExcelWorksheet> sheets, BudgetFormInformation info)
        {
            // Write title label.
            sheets.ForEach(s => s.Cells.WriteRow(info.Layout.Path, new string[] { info.Captions[BudgetFormCaptionKey.WorkItemPath], info.Path }));

            // The allocation caption and the remaining-allocation label only appear when an
            // allocation is set, which matches the two extra rows WriteAllocationRows adds or
            // removes.
            if (info.Allocation != decimal.Zero)
            {
                // Write budget allocation label and values.
                sheets.ForEach(s => s.Cells.WriteRow(info.Layout.BudgetAllocation, new object[] { info.Captions[BudgetFormCaptionKey.BudgetAllocation], info.Allocation }));
                sheets.ForEach(s => s.Cells.WriteCell(info.Layout.RemainingBudgetAllocation, info.Captions[BudgetFormCaptionKey.RemainingBudgetAllocation]));
            }

            // Write period row header.
            sheets.ForEach(s => s.Cells.WriteRow(info.Layout.Periods, info.Periods));

            // Write column dimension row headers.
            sheets.ForEach(s => s.Cells.WriteRow(info.Layout.Columns, new string[] { info.Captions[BudgetFormCaptionKey.Account] }.Concat(info.ColumnDimensions.Select(d => d.Key))));

            // Write any filter controls on top left of form.
            for (var f = 0; f < info.FilterDimensions.Count(); f++)
                sheets.ForEach(s => s.Cells.WriteRow(info.Layout.Filters.ElementAt(f), new string[] { info.FilterDimensions.ElementAt(f).Key, info.FilterDimensions.ElementAt(f).Value }));

            // Write all combinations of GL Accounts and Dimensions.
            var dimensionSets = new IEnumerable<string>[] { info.GlAccounts }.Concat(info.ColumnDimensions.Select(d => d.Value)).GetCombinations();

            for (var f = 0; f < dimensionSets.Count(); f++)
                sheets.ForEach(s => s.Cells.WriteRow(info.Layout.DimensionSets.ElementAt(f), dimensionSets.ElementAt(f)));

            // Write totaling labels, etc.
            sheets.ForEach(s => s.Cells.WriteCell(info.Layout.Total, info.Captions[BudgetFormCaptionKey.Total]));
            sheets.ForEach(s => s.Cells.WriteCell(info.Layout.BudgetTotal, info.Captions[BudgetFormCaptionKey.BudgetTotal]));

            return new ExcelAddress(info.Layout.EntryStart.Row, info.Layout.EntryStart.Column, info.Layout.EntryEnd.Row, info.Layout.EntryEnd.Column);
        }

        /// <summary>
        /// Uses cell B3 to tell whether the sheet already has the two allocation rows. If B3 holds
        /// text and there is no allocation now, rows 3 and 4 are deleted; if B3 is empty and an
        /// allocation now exists, two rows are inserted at row 3. In every other case the sheets
        /// are left as they are.
        /// </summary>
        private static void WriteAllocationRows(ExcelWorksheet[] sheets, bool hasAllocation)
        {
            var isMissingAllocation = !string.IsNullOrEmpty(sheets.FirstOrDefault().Cells[3, 2].Value?.ToString());

            if (isMissingAllocation && !hasAllocation)
                // We've removed the budget allocation from this form, so shift the table up by two rows.
                sheets.ForEach(s => s.DeleteRow(3, 2));
            else if (!isMissingAllocation && hasAllocation)
                // The allocation amount has been added to this form, so shift the entire table down by two rows.
                sheets.ForEach(s => s.InsertRow(3, 2));
        }

        /// <summary>
        /// Places totals in the row and column just outside the entry region. For an entry region
        /// C6:E8, the row totals go in F6 to F8, the column totals in C9 to E9, and the grand total
        /// in F9. The ranges are passed as text through INDIRECT, so Excel does not shift them when
        /// rows or columns are inserted.
        /// </summary>
        private static void WriteTotalingFunctions(IEnumerable<ExcelWorksheet> sheets, bool hasAllocation, ExcelAddress entryRegion)
        {
            if (hasAllocation)
            {
                // This is the grand-total cell, one row below and one column right of the entry
                // region; C4 then shows C3 minus that total.
                var remainingAdddress = ExcelCellBase.GetAddress(entryRegion.End.Row + 1, entryRegion.End.Column + 1);

                sheets.ForEach(s => s.Cells[4, 3].Formula = "=C3-" + remainingAdddress);
            }

            for (var r = 0; r < entryRegion.Rows; r++)
            {
                var currentRow      = entryRegion.Start.Row + r;
                var rowAddress      = ExcelCellBase.GetAddress(currentRow, entryRegion.Start.Column, currentRow, entryRegion.End.Column);

                sheets.ForEach(s => s.Cells[currentRow, entryRegion.End.Column + 1].Formula = "=SUM(INDIRECT(\"" + rowAddress + "\"))");
            }

            for (var c = 0; c < entryRegion.Columns; c++)
            {
                var currentColumn       = entryRegion.Start.Column + c;
                var columnAddress       = ExcelCellBase.GetAddress(entryRegion.Start.Row, currentColumn, entryRegion.End.Row, currentColumn);

                sheets.ForEach(s => s.Cells[entryRegion.End.Row + 1, currentColumn].Formula = "=SUM(INDIRECT(\"" + columnAddress + "\"))");
            }

            sheets.ForEach(s => s.Cells[entryRegion.End.Row + 1, entryRegion.End.Column + 1].Formula = "=SUM(INDIRECT(\"" + entryRegion.Address + "\"))");
        }

        /// <summary>
        /// A1 of the form sheet carries the Auto, Hide, Values and BudgetForm tags. The formulas
        /// sheet carries a BudgetAssignment tag whose arguments are the whole table range from B2
        /// to the grand-total cell, the entry range and the assignment id.
        /// </summary>
        private static void WriteJetTags(ExcelWorksheet formSheet, ExcelWorksheet formulasSheet, long assignmentId, ExcelAddress entryRegion)
        {
            // Write the tags on the form sheet.
            var tags = string.Empty;

            tags = JetTags.AddTag(tags, "Auto", false);
            tags = JetTags.AddTag(tags, "Hide", false);
            tags = JetTags.AddTag(tags, "Values", false);
            tags = JetTags.AddTag(tags, "BudgetForm", false);

            formSheet.Cells[1, 1].Value = tags;

            // Write the tags on the formulas sheet.
            var formulasTags = string.Empty;

            formulasTags = JetTags.AddTag(formulasTags, "FormulasOnly", false);
            formulasTags = JetTags.AddTag(formulasTags, "BudgetAssignment", false, new string[] { formulasSheet.Cells[2, 2, entryRegion.End.Row + 1, entryRegion.End.Column + 1].Address, entryRegion.Address, assignmentId.ToString() });

            formulasSheet.Cells[1, 1].Value = formulasTags;

            // Lock the row and column header cells.
            for (var r = 2; r <= entryRegion.End.Row + 1; r++)
                if (r < entryRegion.Start.Row || r > entryRegion.End.Row)
                    formulasSheet.Cells[r, 1].Value = JetTags.AddTag(string.Empty, "BudgetFormLock", false);
                else
                    formulasSheet.Cells[r, 1].Value = null;

            // The same rule is applied across row 1 for columns, marking the header columns and
            // the totals column.
            for (var c = 2; c <= entryRegion.End.Column + 1; c++)
                if (c < entryRegion.Start.Column || c > entryRegion.End.Column)
                    formulasSheet.Cells[1, c].Value = JetTags.AddTag(string.Empty, "BudgetFormLock", false);
                else
                    formulasSheet.Cells[1, c].Value = null;
        }

        /// <summary>
        /// Each entry cell receives the ids of its period, GL account and column-dimension values,
        /// followed by the id of the first value of each filter, joined with "|/|/|".
        /// </summary>
        private static void WriteValueIds(ExcelWorksheet formulasSheet, BudgetFormAssignment assignment, BudgetFormModel formModel, ExcelAddress entryRegion)
        {
            var periodIds           = assignment.Form.Budget.Periods.Select(p => p.Id.ToString());
            var glAccountIds        = assignment.Form.GLAccounts.Select(a => a.DimensionValue.Id.ToString());
            var columnDimensionIds  = formModel.Columns.Select(c => c.Values.Select(v => v.Id.ToString()).ToArray());
            var filterDimensionIds  = formModel.Filters.Select(f => f.Values.FirstOrDefault().Id.ToString());
            var dimensionSets       = new IEnumerable<string>[] { periodIds, glAccountIds }.Concat(columnDimensionIds).GetCombinations();

            for (var c = 0; c < entryRegion.Columns; c++)
            {
                for (var r = 0; r < entryRegion.Rows; r++)
                {
                    // Combinations are taken column by column: index Rows * c + r, so with 3 entry
                    // rows the cell at r = 0, c = 1 uses combination 3. Column c therefore covers
                    // the block of Rows consecutive combinations starting at Rows * c.
                    var value = dimensionSets.ElementAt(entryRegion.Rows * c + r)
                                             .Concat(filterDimensionIds)
                                             .Join("|/|/|");

                    formulasSheet.Cells[entryRegion.Start.Row + r, entryRegion.Start.Column + c].Value = value;
                }
            }
        }

        /// <summary>
        /// Covers the table from B2 to the grand-total cell. Cells outside the entry region are
        /// shaded light grey, and bold is set or cleared on every cell so a restyle after Update
        /// also removes old bold.
        /// </summary>
        private static void AddFormSheetStyling(ExcelWorksheet formSheet, bool hasAllocationRows, ExcelAddress entryRegion, bool autofit = true)
        {
            for (var r = 2; r <= entryRegion.End.Row + 1; r++)
            {
                for (var c = 2; c <= entryRegion.End.Column + 1; c++)
                {
                    // Style non budget entry rows and columns.
                    if (r < entryRegion.Start.Row || r > entryRegion.End.Row || c < entryRegion.Start.Column || c > entryRegion.End.Column)
                    {
                        formSheet.Cells[r, c].Style.Fill.PatternType = ExcelFillStyle.Solid;
                        formSheet.Cells[r, c].Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));
                    }

                    // B2, plus B3 and B4 when allocation rows exist, count as headers; the row
                    // header is any non-empty cell in the row just above the entry region.
                    var isColumnHeader  = (r == 2 || hasAllocationRows && (r == 3 || r == 4)) && c == 2;
                    var isRowHeader     = r == entryRegion.Start.Row - 1 && !string.IsNullOrEmpty(formSheet.Cells[r, c].Value?.ToString());
                    var isTotalRow      = r == entryRegion.End.Row + 1 && c == 2;

                    // Style bold headers.
                    if (isColumnHeader || isRowHeader || isTotalRow)
                        formSheet.Cells[r, c].Style.Font.Bold = true;
                    else
                        formSheet.Cells[r, c].Style.Font.Bold = false;
                }
            }

            if (autofit)
                // Set cell widths to fit to text once values have been injected.
                formSheet.Cells.AutoFitColumns();

            // Unlock all cells from form protection.
            formSheet.Cells.Style.Locked = false;

            // Lock all cells prior to the actual form values.
            formSheet.Cells[1, 1, entryRegion.End.Row + 1, entryRegion.End.Column + 1].Style.Locked = true;

            // Unlock the form input area from form protection.
            formSheet.Cells[entryRegion.Address].Style.Locked = false;

            // The protection allows formatting changes but keeps locked cells read-only.
            formSheet.Protection.AllowFormatCells   = true;
            formSheet.Protection.AllowFormatColumns = true;
            formSheet.Protection.AllowFormatRows    = true;
            formSheet.Protection.IsProtected        = true;
        }

        /// <summary>
        /// SaveAs leaves the stream positioned at its end, so it is rewound before the bytes are
        /// read back.
        /// </summary>
        private static byte[] GetFormBytes(ExcelPackage package)
        {
            using (var stream = new MemoryStream())
            {
                package.SaveAs(stream);
                stream.Position = 0;

                var data = new byte[stream.Length];

                stream.Read(data, 0, (int)stream.Length);

                return data;
            }
        }

        private static void WriteCell(this ExcelRange range, Cell cell, object value)
        {
            range[cell.Row, cell.Column].Value = value;
        }

        /// <summary>
        /// Writes the values across a single row to the right of startCell, one value per cell.
        /// </summary>
        private static void WriteRow(this ExcelRange range, Cell startCell, IEnumerable<object> values)
        {
            range[startCell.Row, startCell.Column].LoadFromArrays(new object[][] { values.ToArray() });
        }
        #endregion Private Methods
    }
}
