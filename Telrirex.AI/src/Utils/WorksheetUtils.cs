/*
 * Works on the active workbook. MoveReportOptionsToNewSheet copies each report option of the
 * active sheet into rows of an options sheet and replaces the original cells with formulas that
 * point at the copies. GetNextAvailableReportOptionRow picks where appending starts, and
 * GetNextLineosSheetNumber finds the next free numeric suffix for sheets named with the Lineos
 * prefix.
 */
using System;
using System.Linq;
using Telrirex.Excel;
using Telrirex.Excel.Shared.Interfaces;
using Telrirex.Framework;
using Telrirex.Jfx.ViewModels;
using Telrirex.Excel.Shared;
using Telrirex.Data.Shared.Nav;

namespace Telrirex.AI.Utils
{
    public static partial class WorksheetUtils
    {
        public static string LineosSheetPrefix => "Lineos";
        public static void MoveReportOptionsToNewSheet()
        {
            // Screen updating and alerts are turned off inside the try so that the finally block
            // restores them on every path, including the early return when there are no options.
            try
            {
                ExcelContext.Instance.Application.DisableScreenUpdating();
                ExcelContext.Instance.Application.DisableAlerts();
                JetWorksheet activeWorksheet = ExcelContext.Instance.Application.ActiveWorksheet;
                ReportOptionCollection reportOptions = activeWorksheet.GetReportOptions();
                if (reportOptions == null || !reportOptions.Any())
                    return;
                var vm = new ReportOptionsWindowViewModel(ReportOptionMode.DropDown);
                JetWorksheet optionsSheet = vm.OptionsSheet;
                // A new options sheet is used when the view model offers none, or when its sheet
                // is the active sheet itself.
                if (optionsSheet == null || activeWorksheet.Name == optionsSheet.Name)
                {
                    optionsSheet = GetNewOptionsSheet();
                }
                int startRow = GetNextAvailableReportOptionRow(optionsSheet);
                // Each option takes one row. Column A gets the "Option" tag, B the title, C the
                // value, D the lookup and E the tooltip. Each matching cell on the active sheet
                // then becomes a reference, so with a sheet named Opts and row 2 the title cell
                // becomes ='Opts'!B2.
                foreach (ReportOption option in reportOptions)
                {
                    using (JetRange tagCell = optionsSheet.Cell(startRow, 1))
                    {
                        tagCell.AddTag("Option");
                        using (JetRange titleCell = optionsSheet.Cell(startRow, 2))
                        {
                            titleCell.Value = option.Title;

                            //set lookup
                            activeWorksheet.Cells[option.Row, reportOptions.TitleColumn,false].Value = $"='{optionsSheet.Name}'!B{startRow}";
                        }
                        using (JetRange valueCell = optionsSheet.Cell(startRow, 3))
                        {
                            // A formula is copied as a formula so that it keeps calculating on the
                            // options sheet; otherwise the plain value is copied.
                            if (!string.IsNullOrEmpty(option.ValueRange.FormulaString))
                            {
                                valueCell.Formula = option.ValueRange.FormulaString;
                            }
                            else
                            {
                                valueCell.Value = option.ValueRange.Value;
                            }
                            //set lookup
                            activeWorksheet.Cells[option.Row, reportOptions.ValueColumn,false].Value = $"='{optionsSheet.Name}'!C{startRow}";
                        }
                        // The lookup and tooltip columns are written only when the option has
                        // them, which leaves D or E empty on that row otherwise.
                        if (option.LookupRange != null)
                        {
                            using (JetRange lookupCell = optionsSheet.Cell(startRow, 4))
                            {
                                if (!string.IsNullOrEmpty(option.LookupRange.FormulaString))
                                {
                                    lookupCell.Formula = option.LookupRange.FormulaString;
                                }
                                else
                                {
                                    lookupCell.Value = option.LookupRange.Value;
                                }                               
                                //set lookup
                                activeWorksheet.Cells[option.Row, reportOptions.LookupColumn,false].Value = $"='{optionsSheet.Name}'!D{startRow}";
                            }
                        }
                        if(option.Tooltip != null)
                        {
                            using(JetRange tooltipCell = optionsSheet.Cell(startRow,5)) { 
                                tooltipCell.Value = option.Tooltip;                           
                            }

                            activeWorksheet.Cells[option.Row, reportOptions.TooltipColumn,false].Value = $"='{optionsSheet.Name}'!E{startRow}";
                        }
                        startRow++;
                    }
                }
                vm.Dispose();
                // Reactivates the original sheet, since working with the options sheet may have
                // moved the selection.
                activeWorksheet.Activate(); // go back to the original worksheet 
            }
            finally
            {
                ExcelContext.Instance.Application.RestoreScreenUpdating();
                ExcelContext.Instance.Application.RestoreAlerts();
            }
            
        }
        /// <summary>
        /// Appends after existing options. It gives row 2 when the sheet has none, and otherwise
        /// the row after the last option in the collection's order: a last option on row 7 gives 8.
        /// </summary>
        private static int GetNextAvailableReportOptionRow(JetWorksheet optionsSheet)
        {
            ReportOptionCollection existingOptions = optionsSheet.GetReportOptions();
            if (existingOptions == null || !existingOptions.Any())
                return 2;

            ReportOption lastOption = existingOptions.Last();
            return lastOption.Row + 1;
        }

        public static int GetNextLineosSheetNumber()
        {
            int maxNumber = 0;
            using (IJetWorksheetCollection worksheets = ExcelContext.Instance.Report.Worksheets)
            {
                foreach (IJetWorksheet worksheet in worksheets)
                {
                    // The length check skips a sheet named exactly "Lineos". With sheets Lineos3,
                    // Lineos10 and LineosX, the non-numeric suffix fails TryParse, the maximum is
                    // 10, and the method returns 11. With no matching sheets it returns 1.
                    if (worksheet.Name.StartsWith(LineosSheetPrefix) && worksheet.Name.Length > LineosSheetPrefix.Length)
                    {
                        int currentNumber;
                        if (int.TryParse(worksheet.Name.Substring("Lineos".Length), out currentNumber))
                            maxNumber = Math.Max(maxNumber, currentNumber);
                    }
                }
            }
            return maxNumber + 1;
        }
    }
}
